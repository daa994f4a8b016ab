/*
 * Extension methods on Animator that run a callback, or destroy the animator's GameObject, once a
 * state has played past its end. They need an ObservableStateMachineTrigger behaviour on the
 * controller; without it an error is logged and nothing is scheduled. The destroy helpers go
 * through WaitForAction, so they share its conditions.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace AnimatorExtension
{
	public static class ExtensionClass
	{
		/// <summary>
		/// アニメーションの終了待ち
		/// </summary>
		/// <param name="animator">対象となるアニメーター</param>
		/// <param name="completedEvent">アニメーション完了時のコールバック</param>
		public static void WaitForAction(this Animator animator, Action completedEvent)
		{
			// A null state name makes the filter accept whichever state is updating.
			WaitForAction(animator, null, completedEvent);
		}

		/// <summary>
		/// アニメーションの終了待ち
		/// </summary>
		/// <param name="animator">対象となるアニメーター</param>
		/// <param name="completedEvent">アニメーション完了時のコールバック</param>
		/// <remarks>普通のアニメーションでは. animator.IsInTransition()を使用する</remarks>
		public static void WaitForAction(this Animator animator, string targetStateName, Action completedEvent)
		{
			if (animator == null)
			{
				return;
			}

			var trigger = animator.GetBehaviour<ObservableStateMachineTrigger>();

			if (trigger != null)
			{
				// A normalizedTime above 1.0 means at least one full pass of the state has
				// finished, and Take(1) fires the callback a single time and then completes. For a
				// looping state this fires after the first loop.
				trigger.OnStateUpdateAsObservable()
					.Where(info => info.StateInfo.normalizedTime > 1.0f)
					.Where(info => targetStateName == null || info.StateInfo.IsName(targetStateName))
					.Take(1)
					.Subscribe(_ =>
					{
						if (completedEvent != null)
						{
							completedEvent();
						}
					});
			}
			else
			{
				Debug.LogError("ObservableStateMachineTrigger is not found: " + animator.name);
			}
		}

		/// <summary>
		/// アニメーション終了時にゲームオブジェクトを削除する
		/// </summary>
		/// <param name="animator">対象となるアニメーター</param>
		public static void DestroyWhenFinished(this Animator animator)
		{
			if (animator == null)
			{
				return;
			}

			// Object.Destroy defers the removal until after the current frame's update, so the
			// object goes away after the state callback returns.
			animator.WaitForAction(() =>
			{
				UnityEngine.Object.Destroy(animator.gameObject);
			});
		}

		/// <summary>
		/// アニメーション終了時にゲームオブジェクトを削除する
		/// </summary>
		/// <param name="animator">対象となるアニメーター</param>
		/// <remarks>普通のアニメーションでは. animator.IsInTransition()を使用する</remarks>
		public static void DestroyWhenFinished(this Animator animator, string targetStateName)
		{
			if (animator == null)
			{
				return;
			}

			animator.WaitForAction(targetStateName, () =>
			{
				UnityEngine.Object.Destroy(animator.gameObject);
			});
		}
	}
}
