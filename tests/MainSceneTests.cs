/*
 * Drives the main room through the host. Each fact starts a new game, or loads Main directly, then
 * taps objects by name, moves the engine clock with waits, and checks sprites, alpha values,
 * flags, items and saved JSON. All steps in one fact share one engine and one save folder, so
 * every assertion depends on the taps before it. Inventory is set up in one of two ways: GetGear
 * solves the safe, and GiveItems writes items straight into the item manager.
 */
using System.Linq;
using EscapeGame.Common;
using EscapeGameHost;
using NendUnityPlugin.AD;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EscapeGame.Tests
{
	public class MainSceneTests : GameTest
	{
		/// <summary>The stars in order open the safe; the gear it gives flies to the first slot.</summary>
		private static void GetGear()
		{
			// Two right turns face the stars. The stars go left to right, then the safe, one
			// second apart.
			TapAll("TurnRightButton", "TurnRightButton", "StarLeft", "StarMiddle", "StarRight", "Safe");
			// The 1.5 s wait covers the flight; M4 finds the popup gone by then.
			Tap("ItemImage");
			Wait(1.5f);
		}

		private static void GiveItems(params string[] names)
		{
			foreach (var name in names) Items.AddItem(name);
			// Slot images only show added items after RefreshSlot, so call it before any slot is
			// tapped.
			Items.RefreshSlot();
		}

		[Fact]
		public void M1_TheOpeningPlaysEveryStoryCommandAndHidesAtTheEnd()
		{
			Restart();
			Tap("NewGameButton");
			// At 0.7 s the first line has started typing but is not finished.
			Wait(0.7f);
			Assert.Equal("room_intro", SpriteOf("StoryBgImage"));
			Assert.Equal(1f, Get<Image>("BlackFilter").color.a);
			Assert.Contains("sound: bgm_main", Log());
			var typed = Get<Text>("StoryText").text;
			// The text must be a strict prefix of the line, which shows it appears over time.
			Assert.True(typed.Length < "...It is dark.".Length && "...It is dark.".StartsWith(typed), typed);

			// A tap during typing completes the line and plays the skip sound instead of
			// advancing.
			Tap("StoryTapArea");
			Assert.Equal("...It is dark.", Get<Text>("StoryText").text);
			Assert.Contains("sound: se_text_skip", Log());
			Tap("StoryTapArea");
			Assert.Equal(0f, Get<Image>("BlackFilter").color.a);
			Wait(1f);
			Assert.Equal("Where am I?", Get<Text>("StoryText").text);
			Tap("StoryTapArea");
			Assert.Null(Find("StoryMessageBG"));
			Wait(0.25f);
			// 0.25 s into the fade the alpha sits part way; the 0.3–0.7 range allows timing slack.
			Assert.InRange(Get<Image>("StoryFade").color.a, 0.3f, 0.7f);
			Wait(1f);
			Assert.Contains("sound: se_door", Log());
			Wait(1.5f);
			Assert.Equal("The door is locked. I must get out.", Get<Text>("StoryText").text);
			Tap("StoryTapArea");
			// The last tap ends the group and sets the opening flag, which NewGame relies on.
			Assert.Null(Find("StoryBG"));
			Assert.True(Flags.HasFlag(Define.FLAG_OPENING));
		}

		[Fact]
		public void M2_C2_TurnsWrapAtBothEndsThroughInvisibleTapAreasAndSaveThePosition()
		{
			NewGame();
			// The button draws nothing yet still takes the tap below.
			Assert.False(Get<Graphic>("TurnLeftButton").IsDrawn());
			Tap("TurnLeftButton");
			// Turning left from north, facing 0, wraps to west, facing 3, and the new facing is
			// saved.
			Assert.NotNull(Find("Room1_West"));
			Assert.Null(Find("Room1_North"));
			Assert.Contains("\"facingDirection\":3", Saved(Define.PLAYERPREFS_KEY_POSITION));
			Tap("TurnRightButton");
			// Right from west wraps back to north, facing 0.
			Assert.NotNull(Find("Room1_North"));
			Assert.Contains("\"facingDirection\":0", Saved(Define.PLAYERPREFS_KEY_POSITION));
		}

		[Fact]
		public void M3_TheDoorRunsTheLowestPriorityEventWhoseFlagAndSelectedItemBothHold()
		{
			NewGame();
			GiveItems("Key");
			Assert.Equal("door_closed", SpriteOf("Door"));
			// Each tap with no item selected raises the knock counter, so two taps give Knock=2.
			Tap("Door");
			Tap("Door");
			Tap("ItemSlot1");
			// Knock=2 with the key selected: the key event waits for its flag, the knock runs.
			Tap("Door");
			Assert.True(Flags.HasFlag("Knock=3"));
			Assert.False(Flags.HasFlag("DoorUnlocked"));
			Assert.True(Items.HasItem("Key"));

			// Now Knock=3 holds, so the key event runs: the door unlocks, the counter flag is gone
			// and the key is used up.
			Tap("Door");
			Assert.True(Flags.HasFlag("DoorUnlocked"));
			Assert.False(Flags.HasFlag("Knock=3"));
			Assert.False(Items.HasItem("Key"));
			Assert.Equal("door_open", SpriteOf("Door"));
			Tap("Door");
			// Tapping the open door starts a story.
			Assert.NotNull(Find("StoryBG"));
		}

		[Fact]
		public void M4_AGotItemShowsJoinsTheInventoryAndFliesToTheNextFreeSlot()
		{
			NewGame();
			GiveItems("Key");
			// Key already fills slot 1, so the gear must land in slot 2, the next free one.
			TapAll("TurnRightButton", "TurnRightButton", "StarLeft", "StarMiddle", "StarRight", "Safe");
			Assert.Equal("item_gear", SpriteOf("ItemImage"));
			// A got item has no close button; only a tap on its image sends it away.
			Assert.Null(Find("ItemCloseButton"));
			// The gear joins the inventory at once; only the slot image waits for the flight.
			Assert.True(Items.HasItem("Gear"));
			Assert.Null(SpriteOf("ItemSlot2"));
			Tap("ItemImage");
			Wait(0.5f);
			// Half way through the flight the popup is shrinking.
			Assert.True(Find("ItemPopup(Clone)").transform.localScale.x < 1f);
			Wait(1f);
			Assert.Null(Find("ItemPopup(Clone)"));
			Assert.Equal("item_gear", SpriteOf("ItemSlot2"));
		}

		[Fact]
		public void M5_SlotsSelectOpenAndClose_ItemsCombine_ATapGetItemTurnsIntoAnotherOnceItsFlagIsSet()
		{
			NewGame();
			GiveItems("Flashlight", "Battery", "Envelope");
			// The first tap selects, the second tap on the selected slot opens its popup, and the
			// third closes it and clears the selection.
			Tap("ItemSlot1");
			Assert.True(Get<Image>("SelectedSlotFrame").enabled);
			Tap("ItemSlot1");
			Assert.Equal("item_flashlight", SpriteOf("ItemImage"));
			Assert.NotNull(Find("ItemCloseButton"));
			Tap("ItemSlot1");
			Wait(0.5f);
			Assert.Null(Find("ItemPopup(Clone)"));
			Assert.False(Get<Image>("SelectedSlotFrame").enabled);

			// With the flashlight open, selecting the battery and tapping the image combines them.
			// The result is added after Envelope.
			TapAll("ItemSlot1", "ItemSlot1", "ItemSlot2", "ItemImage");
			Assert.Equal(new[] { "Envelope", "LitFlashlight" }, Items.OwnedItemList.Select(x => x.ItemName));
			Tap("ItemImage");
			Wait(1.5f);

			TapAll("ItemSlot1", "ItemSlot1", "ItemImage");
			// Without PanelCleared the tap leaves the envelope as it is.
			Assert.True(Items.HasItem("Envelope"));
			Flags.AddFlag("PanelCleared");
			Tap("ItemImage");
			Wait(0.5f);
			// Once the flag is set, the same tap swaps Envelope for Letter inside the open popup.
			Assert.False(Items.HasItem("Envelope"));
			Assert.True(Items.HasItem("Letter"));
			Assert.Equal("item_letter", SpriteOf("ItemImage"));
		}

		[Fact]
		public void M6_C3_PopupsStack_ReplaceClosesTheFrontOneOnceShown_BackClosesAfterHide_UnknownNamesDoNothing()
		{
			NewGame();
			Tap("TurnRightButton");
			Tap("Shelf");
			Wait(0.5f);
			// The shelf popup has had 0.5 s to show, so this tap replaces it.
			Tap("ShelfDrawer");
			Assert.NotNull(Find("ShelfPopup(Clone)"));
			// During the replace both popups exist; the shelf one closes when the drawer popup has
			// shown.
			Assert.NotNull(Find("DrawerPopup(Clone)"));
			Wait(0.5f);
			Assert.Null(Find("ShelfPopup(Clone)"));
			Tap("DrawerBack");
			// Back keeps the drawer popup until its hide ends 0.5 s later.
			Assert.NotNull(Find("DrawerPopup(Clone)"));
			Wait(0.5f);
			Assert.Null(Find("DrawerPopup(Clone)"));

			EscapeGamePopupManager.Instance.CreateBgPopup("NoSuchPopup");
			Wait(0.5f);
			// An unknown name adds nothing to the holder.
			Assert.Equal(0, Find("PopupHolder").transform.childCount);

			Tap("Shelf");
			Wait(0.5f);
			// The callback clears the popups while the stage moves to Room2.
			EscapeGameStageManager.Instance.MoveToAnotherStage("Room2", () => EscapeGamePopupManager.Instance.ClearAllBgPopups());
			Wait(1.5f);
			Assert.Null(Find("ShelfPopup(Clone)"));
			Assert.NotNull(Find("Room2_Front"));
		}

		[Fact]
		public void M7_StairsFadeOutSwitchRoomAndViewAndFadeIn_AnUnknownRoomMovesNothing()
		{
			NewGame();
			Tap("TurnLeftButton");
			Tap("StairsDown");
			Wait(0.25f);
			Assert.InRange(Get<Image>("EffectFade").color.a, 0.3f, 0.7f);
			// Mid fade-out the old view is still up; the view switches behind the fade.
			Assert.NotNull(Find("Room1_West"));
			Wait(1f);
			Assert.NotNull(Find("Room2_Front"));
			Assert.Null(Find("EffectBG"));
			// Room2 is group index 1, which is saved once the move ends.
			Assert.Contains("\"currentBgGroupIndex\":1", Saved(Define.PLAYERPREFS_KEY_POSITION));

			// The name is room##view. View 1 of Room1 is East, in line with north 0 and west 3 in
			// M2.
			EscapeGameStageManager.Instance.MoveToAnotherStage("Room1##1");
			Wait(1.5f);
			Assert.NotNull(Find("Room1_East"));
			// An unknown room logs one error naming the target and moves nothing; this count lets
			// Dispose accept it.
			expectedErrors = 1;
			EscapeGameStageManager.Instance.MoveToAnotherStage("Attic##1");
			Wait(1.5f);
			Assert.NotNull(Find("Room1_East"));
			Assert.Contains("Attic##1", EngineLoop.Errors.Single());
		}

		[Fact]
		public void M8_TheHintStartsOnlyWhenTheMovieFinishesAndTypesTheRowsLineByLine()
		{
			NewGame();
			Tap("HintButton");
			Assert.NotNull(Find("WatchMoviePopup"));
			// Closing the offer skips the hint.
			Tap("CloseMovieButton");
			Assert.Null(Find("WatchMoviePopup"));
			Wait(1f);
			Tap("HintButton");
			Tap("WatchMovieButton");
			Assert.True(AdfurikunMovieRewardUtility.instance.IsPlaying);
			Wait(2f);
			// No hint 2 s into the movie; it appears only after the movie ends.
			Assert.Null(Find("HintBG"));
			Wait(1.5f);
			Assert.NotNull(Find("HintBG"));
			Tap("HintTapArea");
			Wait(1.5f);
			// Each tap after a row is typed types the next row.
			Assert.Equal("Look at every wall of the room.", Get<Text>("HintText").text);
			Tap("HintTapArea");
			Wait(1.5f);
			Assert.Equal("The picture tells an order.", Get<Text>("HintText").text);
			Tap("HintTapArea");
			// A tap after the last row closes the hint.
			Assert.Null(Find("HintBG"));

			// A movie played with no callback does not run the last one again.
			AdManager.Instance.PlayMovieAds(null);
			Wait(3.5f);
			Assert.Null(Find("HintBG"));
		}

		[Fact]
		public void M9_TheDialCyclesItsReels_TheGatedReelAppearsWithTheGear_TheRightNumberGivesTheKey()
		{
			NewGame();
			GetGear();
			TapAll("TurnLeftButton", "Shelf", "ShelfDrawer");
			// The third reel starts hidden, and a tap alone does not reveal it.
			Assert.Equal(0f, Get<Image>("Reel3").color.a);
			Tap("Reel3");
			Assert.Equal(0f, Get<Image>("Reel3").color.a);
			TapAll("ItemSlot1", "Reel3");
			// The gear is selected and used on the reel, which shows the reel and uses up the
			// gear.
			Assert.Equal(1f, Get<Image>("Reel3").color.a);
			Assert.False(Items.HasItem("Gear"));

			// Counting from 0, Reel1 reaches 2, and Reel2 wraps back to 0 after four taps.
			TapAll("Reel1", "Reel1", "Reel2", "Reel2", "Reel2", "Reel2");
			Assert.Equal("dial_0", SpriteOf("Reel2"));
			// Each tap saves the reel values as a JSON list under a key built from gimmick, object
			// and clear flag.
			Assert.Contains("[2,0,0]", Saved("DialGimmickCleared_DrawerDial_DialCleared"));
			// Reel2 goes to 1 and Reel3 to 3, giving 2,1,3. That is the number that sets
			// DialCleared and gives the key.
			TapAll("Reel2", "Reel3", "Reel3", "Reel3");
			Assert.True(Flags.HasFlag("DialCleared"));
			Assert.Equal("item_key", SpriteOf("ItemImage"));
			Tap("Reel1");
			// Once the dial is solved, taps leave the reels as they are.
			Assert.Equal("dial_2", SpriteOf("Reel1"));
		}

		[Fact]
		public void M10_ArrangeInsertsTheGemAndSwapsSlotsUntilTheRightOrder()
		{
			NewGame();
			GiveItems("Gem");
			TapAll("TurnLeftButton", "StairsDown");
			Wait(1f);
			TapAll("Cabinet");
			// Slot 3 starts empty at alpha 0; the selected gem fills it with green and is used up.
			Assert.Equal(0f, Get<Image>("GemSlot3").color.a);
			TapAll("ItemSlot1", "GemSlot3");
			Assert.Equal("gem_green", SpriteOf("GemSlot3"));
			Assert.Equal(1f, Get<Image>("GemSlot3").color.a);
			Assert.False(Items.HasItem("Gem"));
			Tap("GemSlot1");
			// Tapping a filled slot lifts it 50 units to mark it picked.
			Assert.Equal(50f, Find("GemSlot1").transform.localPosition.y);
			Tap("GemSlot2");
			// Tapping slot 2 swaps the picked gem into it. That gives [1,0,2], the answer, so the
			// flag and the battery follow.
			Assert.Equal("gem_red", SpriteOf("GemSlot2"));
			Assert.True(Flags.HasFlag("CabinetCleared"));
			Assert.Equal("item_battery", SpriteOf("ItemImage"));
			Assert.Contains("[1,0,2]", Saved("ArrangeGimmickCleared_CabinetArrange_CabinetCleared"));
		}

		[Fact]
		public void M10_AMoveIntoAnEmptySlotThatCompletesTheAnswerRunsTheClearEvent()
		{
			Restart("Main");
			EscapeGamePopupManager.Instance.CreateBgPopup("CabinetPopup");
			Wait(0.5f);
			// Loader.Set makes the answer [1,0,-1], so an empty slot is part of it.
			Loader.Set(Find("CabinetArrange").GetComponent<EscapeGameArrangeGimmickController>(), "answerIndexArray", new object[] { 1, 0, -1 });
			// Each pair moves a gem through the empty slot. The last move lands in an empty slot
			// and must still run the clear event.
			TapAll("GemSlot1", "GemSlot3", "GemSlot2", "GemSlot1", "GemSlot3", "GemSlot2");
			Assert.True(Flags.HasFlag("CabinetCleared"));
		}

		[Fact]
		public void M11_LampsLockWhileLit_AWrongTapResets_TheRightOrderSolvesAndIsSaved()
		{
			NewGame();
			TapAll("TurnLeftButton", "StairsDown");
			Wait(1f);
			TapAll("TurnRightButton", "Panel");
			Tap("Lamp1");
			Tap("Lamp3");
			Assert.Equal("lamp_on", SpriteOf("Lamp1"));
			// While Lamp1 is lit, the Lamp3 tap is ignored; Lamp1 goes off by 0.6 s.
			Assert.Null(SpriteOf("Lamp3"));
			Wait(0.6f);
			Assert.Null(SpriteOf("Lamp1"));

			TapAll("Lamp3", "Lamp2", "Lamp1");
			// The order 3,2,1 is wrong and sets nothing.
			Assert.False(Flags.HasFlag("PanelCleared"));
			TapAll("Lamp3", "Lamp1");
			Tap("Lamp2");
			// The order 3,1,2 solves the panel; the solved state is saved as a bool and the gem
			// appears.
			Assert.True(Flags.HasFlag("PanelCleared"));
			Assert.True(PreviewLabs.PlayerPrefs.GetBool("SequentialGimmickCleared_PanelLamps_PanelCleared"));
			Assert.Equal("item_gem", SpriteOf("ItemImage"));
		}

		[Fact]
		public void M12_CounterAndSequentialFlagsSetByEventsAreReadByTriggersAfterARestart()
		{
			NewGame();
			// Two knocks and two stars in order leave Knock=2 and Order=2.
			TapAll("Door", "Door", "TurnLeftButton", "TurnLeftButton", "StarLeft", "StarMiddle");
			Restart();
			Tap("ContinueButton");
			Wait(1.5f);
			Assert.True(Flags.HasFlag("Knock=2"));
			Assert.True(Flags.HasFlag("Order=2"));
			// After continuing, the saved Order=2 lets the last star finish the order and open the
			// safe.
			TapAll("StarRight", "Safe");
			Assert.True(Items.HasItem("Gear"));
		}

		[Fact]
		public void M13_ComingBackFromTheBackgroundShowsAnInterstitial()
		{
			NewGame();
			Assert.False(NendAdInterstitial.Instance.IsShowing);
			EngineLoop.Pause(true);
			Assert.False(NendAdInterstitial.Instance.IsShowing);
			EngineLoop.Pause(false);
			// Pausing alone shows nothing; the interstitial appears on resume.
			Assert.True(NendAdInterstitial.Instance.IsShowing);
		}

		[Fact]
		public void M14_M15_C3_EachTapSpawnsAnEffectThatRemovesItself_ButtonsPlayTheirClickSound()
		{
			NewGame();
			Tap("HintButton");
			Assert.Contains("sound: se_click", Log());
			// The effect is parented to TapEffectLayer and gone within 0.5 s.
			Assert.Equal(Find("TapEffectLayer").transform, Find("TapEffect(Clone)").transform.parent);
			Wait(0.5f);
			Assert.Null(Find("TapEffect(Clone)"));
		}

		[Fact]
		public void C1_TheBgmPlaysItsIntroOnceThenLoopsFromEndBackToIntro()
		{
			NewGame();
			var bgm = SoundManager.Instance.gameObject.GetComponents<AudioSource>().Single(s => s.isPlaying);
			Assert.Equal("bgm_main", bgm.clip.name);
			Assert.Equal(0.5f, bgm.volume);
			// The wait brings the playhead to 19 s. Two seconds later it reads about 5 s rather
			// than 21, so the loop skips the intro.
			Wait(20f - bgm.time - 1f);
			Assert.InRange(bgm.time, 18.9f, 19.1f);
			Wait(2f);
			Assert.InRange(bgm.time, 4.9f, 5.1f);
		}
	}
}
