/*
 * A background popup that plays Show on Start and hands a call to OnShown to the animator's
 * WaitForAction. The back button plays Hide and, once that state has passed its end, asks the
 * popup manager to close this popup. Close destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;
using AnimatorExtension;

namespace EscapeGame
{
	public class EscapeGamePopupController : MonoBehaviour
	{
		[SerializeField]
		private Button backButton;

		private Animator animator;

		public string PopupName { get; set; }

		/// <summary>
		/// Read when the WaitForAction callback runs, so it must be set before then.
		/// </summary>
		public Action OnShown { get;set; }

		private void Start ()
		{
			animator = GetComponent<Animator> ();
			animator.Play ("Show");
			animator.WaitForAction (() => {
				if (OnShown != null) {
					OnShown ();
				}
			});

			backButton.OnClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				animator.Play ("Hide");
				var trigger = animator.GetBehaviour<ObservableStateMachineTrigger> ();
				trigger.OnStateUpdateAsObservable ().Where (info => info.StateInfo.normalizedTime > 1f)
					.Where (info => info.StateInfo.IsName ("Hide")).Take (1).Subscribe (_ => {
					SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CloseBgPopup (this);
				});
			});
		}

		public void Close ()
		{
			Destroy (gameObject);
		}
	}
}
