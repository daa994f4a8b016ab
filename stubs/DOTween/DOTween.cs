// Stand-in for DOTween: DOScale and DOJump move a transform on the engine's frames, then OnComplete runs.
using System;
using R3;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public class Tween
	{
		internal TweenCallback onComplete;
	}

	public static class ShortcutExtensions
	{
		public static Tween DOScale(this Transform target, float endValue, float duration)
		{
			var start = target.localScale;
			return Run(target, duration, rate => target.localScale = Vector3.Lerp(start, new Vector3(endValue, endValue, endValue), rate));
		}

		public static Tween DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration)
		{
			var start = target.position;
			return Run(target, duration, rate =>
			{
				var height = jumpPower * (float)Math.Abs(Math.Sin(rate * numJumps * Math.PI));
				target.position = Vector3.Lerp(start, endValue, rate) + new Vector3(0, height, 0);
			});
		}

		public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
		{
			tween.onComplete = action;
			return tween;
		}

		private static Tween Run(Transform target, float duration, Action<float> apply)
		{
			var tween = new Tween();
			var time = 0f;
			IDisposable subscription = null;
			subscription = Observable.EveryUpdate().Subscribe(_ =>
			{
				if (target == null)
				{
					subscription.Dispose();
					return;
				}
				time += Time.deltaTime;
				apply(Math.Min(time / duration, 1f));
				if (time >= duration)
				{
					subscription.Dispose();
					if (tween.onComplete != null) tween.onComplete();
				}
			});
			return tween;
		}
	}
}
