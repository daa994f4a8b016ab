/*
 * Runs the ending screen. Start writes the serialized share texture to a PNG in persistent storage
 * and registers Initialize with the game manager's initialized event. Initialize then wires the
 * tweet, error-close, review and back-to-title buttons, each ignoring repeat clicks within 60
 * frames. A tweet posts the defined message together with the saved image path. An error or
 * missing-app result fills the error text and shows the popup.
 */
using System;
using System.IO;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace EscapeGame
{
	public class EscapeGameEndingManager : MonoBehaviour
	{
		[SerializeField]
		private Button tweetButton;
		[SerializeField]
		private Button reviewButton;
		[SerializeField]
		private Button toTitleButton;
		[SerializeField]
		private RectTransform twitterErrorPopupTr;
		[SerializeField]
		private Text twitterErrorText;
		[SerializeField]
		private Button twitterErrorCloseButton;
		[SerializeField]
		private Texture2D tweetTexture;
		 
		private string tweetImagePath;

		private void Start ()
		{
			EscapeGame.Common.GameManager.Instance.InitializedEvent += Initialize;
			twitterErrorPopupTr.gameObject.SetActive (false);
			tweetImagePath = Application.persistentDataPath + "/ShareImage.png";
			// EncodeToPNG needs the texture to be readable in its import settings.
			byte[] bytes = tweetTexture.EncodeToPNG ();
			// The file is written on every Start, so the shared image always matches the current
			// texture.
			File.WriteAllBytes (tweetImagePath, bytes);
		}

		private void Initialize ()
		{
			//ツイートボタン処理
			tweetButton.OnClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				SWorker.SocialWorker.PostTwitter (Common.Define.TWEET_MESSAGE, string.Empty, tweetImagePath, result => {
					// Only Error and NotAvailable are handled; any other result leaves the popup
					// hidden.
					switch (result) {
					case SWorker.SocialWorkerResult.Error:
						twitterErrorText.text = "<color=red><size=40>ツイートに失敗しました。</size></color>\n電波の良い場所でやり直してください。";
						twitterErrorPopupTr.gameObject.SetActive (true);
						break;
					case SWorker.SocialWorkerResult.NotAvailable:
						twitterErrorText.text = "Twitterアプリを\nインストールしてください。";
						twitterErrorPopupTr.gameObject.SetActive (true);
						break;
					}
				});
			});

			twitterErrorCloseButton.OnClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				twitterErrorPopupTr.gameObject.SetActive (false);
			});

			reviewButton.OnClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				Application.OpenURL (Common.Define.STORE_URL_ANDROID);
			});

			//タイトルに戻るボタン処理
			toTitleButton.OnClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				TransitionManager.FadeOut ("Title");
			});
		}
	}
}
