/*
 * Covers the title and ending scenes: first-run fade and banners, new game with and without a
 * save, continue, credit links, the sound setting, the move from Main to Ending, and the ending's
 * share and store buttons. Each fact restarts the engine on the shared save folder, so what one
 * part saves is what the next Restart loads. Sounds played and URLs opened are checked through
 * lines in the host's log.
 */
using EscapeGame.Common;
using NendUnityPlugin.AD;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EscapeGame.Tests
{
	public class TitleAndEndingTests : GameTest
	{
		[Fact]
		public void T1_T2_FirstRunFadesInWithBannersAndNoContinue_NewGameGoesToMain_ContinueShownOnceOpeningSaved()
		{
			// The constructor loaded no scene, so this is a first run whose early frames can be
			// checked.
			EngineLoop.LoadScene("Title");
			EngineLoop.Step(10);
			Assert.InRange(Get<Image>("TransitionFade").color.a, 0.1f, 0.95f);
			Wait(1f);
			// The fade object is removed once the fade ends.
			Assert.Null(Find("TransitionFade"));
			Assert.True(Get<NendAdBanner>("NendBannerHeader(Clone)").IsShowing);
			Assert.True(Get<NendAdBanner>("NendBannerFooter(Clone)").IsShowing);
			// With no save yet, there is no continue button.
			Assert.Null(Find("ContinueButton"));

			Tap("NewGameButton");
			Wait(1f);
			Assert.Equal("Main", EngineLoop.SceneName);
			Assert.NotNull(Find("StoryBG"));

			Restart();
			// After a new game reached Main, the next start offers continue.
			Assert.NotNull(Find("ContinueButton"));
		}

		[Fact]
		public void T3_NewGameWithSaveAsksFirst_CancelCloses_DeleteWipesTheSaveAndTheOpeningPlaysAgain()
		{
			NewGame();
			Restart();
			Tap("NewGameButton");
			// With a save, new game asks first; cancel closes the popup and stays on the title.
			Assert.NotNull(Find("DeleteSavePopup"));
			Tap("CancelDeleteButton");
			Assert.Null(Find("DeleteSavePopup"));
			Assert.Equal("Title", EngineLoop.SceneName);

			Wait(1f);
			Tap("NewGameButton");
			Tap("DeleteSaveButton");
			// Delete wipes the position and flag keys at once; the scene changes about a second
			// later and the opening plays again.
			Assert.False(PreviewLabs.PlayerPrefs.HasKey(Define.PLAYERPREFS_KEY_POSITION));
			Assert.False(PreviewLabs.PlayerPrefs.HasKey(Define.PLAYERPREFS_KEY_FLAG));
			Wait(1f);
			Assert.Equal("Main", EngineLoop.SceneName);
			Assert.NotNull(Find("StoryBG"));
		}

		[Fact]
		public void T4_C4_ContinueAfterARestartComesBackToTheSameRoomViewItemsFlagsAndGimmicks()
		{
			NewGame();
			TapAll("TurnRightButton", "TurnRightButton", "StarLeft", "StarMiddle", "StarRight", "Safe");
			Tap("ItemImage");
			Wait(1.5f);

			Restart();
			Tap("ContinueButton");
			Wait(1.5f);
			Assert.Equal("Main", EngineLoop.SceneName);
			// The south view, the gear in slot 1, the open safe and the skipped opening all come
			// back from the save.
			Assert.NotNull(Find("Room1_South"));
			Assert.Equal("item_gear", SpriteOf("ItemSlot1"));
			Assert.Equal("safe_open", SpriteOf("Safe"));
			Assert.Null(Find("StoryBG"));
		}

		[Fact]
		public void T5_CreditPopupOpensItsThreeLinksAndCloses()
		{
			Restart();
			Tap("CreditButton");
			Assert.NotNull(Find("CreditPopup"));
			TapAll("OtherApp1Button", "OtherApp2Button", "HomepageButton");
			var log = Log();
			// Each link button logs the URL it opens.
			Assert.Contains("open URL: " + Define.OTHERAPP1_ANDROID, log);
			Assert.Contains("open URL: " + Define.OTHERAPP2_ANDROID, log);
			Assert.Contains("open URL: " + Define.BRIRETEC_HP, log);
			Tap("CloseCreditButton");
			Assert.Null(Find("CreditPopup"));
		}

		[Fact]
		public void T6_SoundButtonTurnsSeOffSwapsItsSpriteAndTheSettingSurvivesARestart()
		{
			Restart();
			Tap("SoundButton");
			Assert.Equal("btn_sound_off", SpriteOf("SoundButton"));
			// The toggle's own click is logged at 0.50, the volume before sound effects turned
			// off.
			Assert.Contains("sound: se_click (volume 0.50)", Log());

			Restart();
			Assert.False(GameManager.Instance.SettingInfo.IsSeVolumeOn);
			Tap("CreditButton");
			// The off setting was reloaded, so clicks now play at 0.00.
			Assert.Contains("sound: se_click (volume 0.00)", Log());
			Tap("SoundButton");
			Assert.Equal("btn_sound_on", SpriteOf("SoundButton"));
			Assert.True(GameManager.Instance.SettingInfo.IsSeVolumeOn);
		}

		[Fact]
		public void M16_AStoryChangeSceneReachesTheEnding()
		{
			NewGame();
			EscapeGameFlagManager.Instance.AddFlag("DoorUnlocked");
			Tap("Door");
			Wait(1f);
			Tap("StoryTapArea");
			// Right after the last tap the scene is still Main, because the change waits; Ending
			// is loaded 1.5 s later.
			Assert.Equal("Main", EngineLoop.SceneName);
			Wait(1.5f);
			Assert.Equal("Ending", EngineLoop.SceneName);
		}

		[Fact]
		public void E1_TweetHandsOnMessageAndImage_AnErrorAnswerOpensTheErrorPopupWhichCloses()
		{
			Restart("Ending");
			var image = System.IO.Path.Combine(Application.persistentDataPath, "ShareImage.png");
			// Loading Ending writes the share image, checked by its first four bytes.
			Assert.Equal(new byte[] { 137, 80, 78, 71 }, System.IO.File.ReadAllBytes(image)[..4]);
			Tap("TweetButton");
			// Line breaks in the message are logged as spaces.
			Assert.Contains("share to Twitter: " + Define.TWEET_MESSAGE.Replace("\n", " ") + " (image " + image + ")", Log());
			Assert.Null(Find("TwitterErrorPopup"));

			// Without the image the next share fails and shows red error text in a popup.
			System.IO.File.Delete(image);
			Wait(1f);
			Tap("TweetButton");
			Assert.StartsWith("<color=red>", Get<Text>("TwitterErrorText").text);
			Tap("TwitterErrorCloseButton");
			Assert.Null(Find("TwitterErrorPopup"));
		}

		[Fact]
		public void E2_ReviewOpensTheStoreAndToTitleFadesBackToTheTitle()
		{
			Restart("Ending");
			Tap("ReviewButton");
			// This button opens the Android store URL.
			Assert.Contains("open URL: " + Define.STORE_URL_ANDROID, Log());
			Tap("ToTitleButton");
			Wait(0.25f);
			// A quarter second into the fade back to the title, the alpha sits part way.
			Assert.InRange(Get<Image>("TransitionFade").color.a, 0.3f, 0.8f);
			Wait(1f);
			Assert.Equal("Title", EngineLoop.SceneName);
		}
	}
}
