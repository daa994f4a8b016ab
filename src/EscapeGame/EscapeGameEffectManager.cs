/*
 * Fades a full-screen image to opaque and back, each over half a second, driven by per-frame
 * update events. FadeOut shows the background image and raises the fade image's alpha from 0 to 1.
 * FadeIn lowers it from 1 to 0, then hides the background again. Each method takes an optional
 * callback that runs once its fade finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UniRx.Triggers;

namespace EscapeGame
{
	public class EscapeGameEffectManager : SingletonMonoBehaviour<EscapeGameEffectManager>
	{
		[SerializeField]
		private Image effectBGImage;
		[SerializeField]
		private Image tapAreaImage;
		[SerializeField]
		private Image fadeImage;

		public void Initialize ()
		{
			effectBGImage.gameObject.SetActive (false);
			tapAreaImage.OnPointerClickAsObservable ().Subscribe (x => {
			});
		}

		public void FadeOut (Action onCompleted = null)
		{
			effectBGImage.gameObject.SetActive (true);
			var time = 0f;
			var duration = 0.5f;
			this.UpdateAsObservable ().Do (_ => {
				time += Time.deltaTime;
			}).Select (_ => time / duration).TakeWhile (rate => rate <= 1).Subscribe (x => {
				var color = fadeImage.color;
				color.a = Mathf.Lerp (0, 1, x);
				fadeImage.color = color;
			}, () => {
				// The last rate seen can fall short of 1, so alpha is set to exactly 1 on
				// completion.
				fadeImage.color = new Color (fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, 1);
				if (onCompleted != null) {
					onCompleted ();
				}
			});
		}

		public void FadeIn (Action onCompleted = null)
		{
			var time = 0f;
			var duration = 0.5f;
			this.UpdateAsObservable ().Do (_ => {
				time += Time.deltaTime;
			}).Select (_ => time / duration).TakeWhile (rate => rate <= 1).Subscribe (x => {
				var color = fadeImage.color;
				color.a = Mathf.Lerp (1, 0, x);
				fadeImage.color = color;
			}, () => {
				fadeImage.color = new Color (fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, 0);
				if (onCompleted != null) {
					onCompleted ();
				}
				// The background is hidden only after the callback has run.
				effectBGImage.gameObject.SetActive (false);
			});
		}
	}
}
