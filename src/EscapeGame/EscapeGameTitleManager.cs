/*
 * Runs the title screen. Start registers Initialize on GameManager's InitializedEvent, loads the
 * flags and shows the continue button only when the opening flag is set. The button handlers are
 * subscribed in Initialize, so they do nothing until that event fires. Starting a new game over an
 * existing save asks for confirmation, and confirming deletes all flags before entering the Main
 * scene. Most buttons use ThrottleFirstFrame(60); the sound toggle does not.
 */
using System;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using EscapeGame.Common;

namespace EscapeGame
{
	public class EscapeGameTitleManager : MonoBehaviour
	{
		[SerializeField]
		private Button newGameButton;
		[SerializeField]
		private Button continueButton;
		[SerializeField]
		private Button creditButton;

		[SerializeField]
		private RectTransform confirmDeleteSavePopupTr;
		[SerializeField]
		private Button deleteSaveButton;
		[SerializeField]
		private Button cancelToDeleteSaveButton;

		[SerializeField]
		private RectTransform creditPopupTr;
		[SerializeField]
		private Button otherAppButton1;
		[SerializeField]
		private Button otherAppButton2;
		[SerializeField]
		private Button valritraHpButton;
		[SerializeField]
		private Button closeCreditPopupButton;

		[SerializeField]
		private Button soundButton;
		[SerializeField]
		private Sprite soundOnSprite;
		[SerializeField]
		private Sprite soundOffSprite;
		//==========================
		// フィールド
		//==========================
		private bool hasData = false;
		//==========================
		// メソッド
		//==========================
		/// <summary>
		/// 起動時のコールバック
		/// </summary>
		private void Start()
		{
			// Initialize runs when GameManager raises this event; that is where the fade-in and
			// every button subscription happen.
			GameManager.Instance.InitializedEvent += Initialize;
			// The flags must be initialized before HasFlag is queried below.
			SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.Initialize();
			// hasData is read only here. It decides whether New Game opens the delete confirmation
			// instead of starting directly.
			hasData = SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag(Define.FLAG_OPENING);
			continueButton.gameObject.SetActive(hasData);
			confirmDeleteSavePopupTr.gameObject.SetActive(false);
			creditPopupTr.gameObject.SetActive(false);
			AdManager.Instance.Initialize();
			AdManager.Instance.ShowBannarAds();
		}

		private void Initialize()
		{
			TransitionManager.FadeIn();
			// ThrottleFirstFrame(60) accepts a click and then ignores clicks for the next 60
			// frames, so a double tap cannot start two transitions.
			newGameButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x =>
			{
				if (hasData)
				{
					confirmDeleteSavePopupTr.gameObject.SetActive(true);
				}
				else
				{
					TransitionManager.FadeOut("Main");
				}
			});
			continueButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => TransitionManager.FadeOut("Main"));
			deleteSaveButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x =>
			{
				// The flags are deleted before the fade-out begins, so the next scene finds no
				// saved flags.
				SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.DeleteAllFlags();
				TransitionManager.FadeOut("Main");
			});
			cancelToDeleteSaveButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => confirmDeleteSavePopupTr.gameObject.SetActive(false));
			creditButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => creditPopupTr.gameObject.SetActive(true));
			otherAppButton1.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => Application.OpenURL(Define.OTHERAPP1_ANDROID));
			otherAppButton2.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => Application.OpenURL(Define.OTHERAPP2_ANDROID));
			valritraHpButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => Application.OpenURL(Define.BRIRETEC_HP));
			closeCreditPopupButton.OnClickAsObservable().ThrottleFirstFrame(60).Subscribe(x => creditPopupTr.gameObject.SetActive(false));
			// Only the sound-effect volume setting is toggled, and the button sprite follows the
			// new state. GameManager saves the setting right away.
			soundButton.OnClickAsObservable().Subscribe(x =>
			{
				var backgroundImg = soundButton.GetComponent<Image>();

				if (GameManager.Instance.SettingInfo.IsSeVolumeOn)
				{
					GameManager.Instance.SettingInfo.SetSeVolumeOff();
					backgroundImg.sprite = soundOffSprite;
				}
				else
				{
					GameManager.Instance.SettingInfo.SetSeVolumeOn();
					backgroundImg.sprite = soundOnSprite;
				}

				GameManager.Instance.SaveData();
			});
		}
	}
}
