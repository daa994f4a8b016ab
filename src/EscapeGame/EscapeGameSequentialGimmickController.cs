/*
 * A tap puzzle where elements must be switched on in the order given by answerIndexArray. Each tap
 * toggles an element. A correct switch-on advances answerIndex, and any other tap resets it to 0.
 * Completing the sequence plays a sound and calls Clear. Clear stores the cleared state, runs the
 * configured event and updates flags. With isAutoOff, a tapped element switches itself off after
 * 0.5 s, and input can be locked until then.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UniRx.Triggers;

namespace EscapeGame
{
	public class EscapeGameSequentialGimmickController : MonoBehaviour
	{
		[Serializable]
		class SequentialGimmickElement
		{
			[SerializeField]
			private Image elementImage;
			public Image ElementImage
			{
				get { return elementImage; }
			}
			[SerializeField]
			private Sprite onSprite;
			public Sprite OnSprite
			{
				get { return onSprite; }
			}

			/// <summary>
			/// Not serialized, so every element starts off each time the scene loads; only the
			/// cleared state is stored.
			/// </summary>
			private bool isOn = false;
			public bool IsOn
			{
				get { return isOn; }
			}

			public void Shift ()
			{
				isOn = !isOn;
				SetCurrentImageSprite ();
			}

			public void SetCurrentImageSprite ()
			{
				var color = elementImage.color;
				if (isOn) {
					elementImage.sprite = onSprite;
					color.a = 1;
				} else {
					elementImage.sprite = null;
					color.a = 0;
				}
				elementImage.color = color;
			}
		}

		[SerializeField]
		private SequentialGimmickElement[] elementArray;
		[SerializeField]
		private bool isAutoOff;
		[SerializeField]
		private bool isLockedWhenAutoOff;
		[SerializeField]
		private AudioClip elementTapSound;
		[SerializeField]
		private int[] answerIndexArray;

		[SerializeField]
		private AudioClip correctSound;

		[SerializeField]
		private Common.EventTypeEnum eventType;
		[SerializeField]
		private string eventContents;
		[SerializeField]
		private string newFlagName;
		[SerializeField]
		private string removeFlagName;

		/// <summary>
		/// Count of correct steps so far and index of the next expected element.
		/// </summary>
		private int answerIndex;
		private bool isClear = false;
		private bool isLocked = false;

		private void Start ()
		{
			// A gimmick cleared in an earlier session ignores all taps and does not rerun its
			// event.
			isClear = LoadIsClear ();

			for (int i = 0; i < elementArray.Length; i++) {
				var gimmickElement = elementArray [i];
				// A per-iteration copy, so each handler keeps its own index.
				var index = i;
				gimmickElement.SetCurrentImageSprite ();

				gimmickElement.ElementImage.OnPointerClickAsObservable ().Where (x => !isClear && !isLocked).Subscribe (x => {
					if (isAutoOff) {
						// In auto-off mode an element that is already on ignores taps, so it
						// cannot be switched off by hand.
						if (gimmickElement.IsOn) {
							return;
						}
						if (isLockedWhenAutoOff) {
							isLocked = true;
						}
						// AddTo(this) disposes the timer if the component is destroyed before it
						// fires.
						Observable.Timer (TimeSpan.FromSeconds (0.5f)).Subscribe (_ => {
							gimmickElement.Shift ();
							isLocked = false;
						}).AddTo (this);
					}
					gimmickElement.Shift ();
					// Example with answer [2,0,1]: taps 2, 0, 1 bring answerIndex to 3, which
					// equals the length, so Clear runs. A tap on 1 first resets the count.
					// Switching an element off also resets it.
					if (index == answerIndexArray [answerIndex] && gimmickElement.IsOn) {
						answerIndex++;
						if (answerIndex >= answerIndexArray.Length) {
							if (correctSound != null) {
								SingletonMonoBehaviour<SoundManager>.Instance.PlaySe (correctSound);
							}
							Clear ();
						} else if (elementTapSound != null) {
							SingletonMonoBehaviour<SoundManager>.Instance.PlaySe (elementTapSound);
						}
					} else {
						if (elementTapSound != null) {
							SingletonMonoBehaviour<SoundManager>.Instance.PlaySe (elementTapSound);
						}
						answerIndex = 0;
					}
				});
			}
		}

		private void Clear ()
		{
			isClear = true;
			SaveIsClear ();
			switch (eventType) {
			case Common.EventTypeEnum.None:
				break;
			case Common.EventTypeEnum.Script:
				SingletonMonoBehaviour<EscapeGameStoryManager>.Instance.StartScript (eventContents);
				break;
			case Common.EventTypeEnum.BgPopup:
				SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CreateBgPopup (eventContents);
				break;
			case Common.EventTypeEnum.GetItem:
				SingletonMonoBehaviour<EscapeGameItemManager>.Instance.ShowItemPopup (eventContents);
				break;

			case Common.EventTypeEnum.MoveStage:
				SingletonMonoBehaviour<EscapeGameStageManager>.Instance.MoveToAnotherStage (eventContents, () => {
					SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.ClearAllBgPopups ();
				});
				break;
			case Common.EventTypeEnum.ReplaceBgPopup:
				SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CreateBgPopup (eventContents, true);
				break;
			}
			if (!string.IsNullOrEmpty (newFlagName)) {
				SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.AddFlag (newFlagName);
			}
			if (!string.IsNullOrEmpty (removeFlagName)) {
				SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.DeleteFlag (removeFlagName);
			}
		}

		private string GetKeyWhenClear ()
		{
			// The key combines object name and newFlagName, so two gimmicks with the same name and
			// flag share one cleared state.
			return string.Format ("SequentialGimmickCleared_{0}_{1}", gameObject.name, newFlagName);
		}

		private void SaveIsClear ()
		{
			PreviewLabs.PlayerPrefs.SetBool (GetKeyWhenClear (), isClear);
		}

		private bool LoadIsClear ()
		{
			return PreviewLabs.PlayerPrefs.GetBool (GetKeyWhenClear (), false);
		}
	}
}
