/*
 * Checks the rules of the flag, hint, typing, gimmick and save code by calling the manager
 * singletons and PlayerPrefsUtils directly. Most facts load Main without the title or opening.
 * Loader.Set swaps in handmade hint and story data, and results are read back through the GameTest
 * helpers.
 */
using System.Collections.Generic;
using System.Linq;
using EscapeGame.Common;
using EscapeGameHost;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace EscapeGame.Tests
{
	public class RuleTests : GameTest
	{
		[Fact]
		public void Flags_PlainCounterAndSequentialRules_ExactMatch_DeleteByBareName()
		{
			Restart("Main");
			// A comma-separated string adds each flag in it.
			Flags.AddFlag("A,B");
			Assert.True(Flags.HasFlag("A") && Flags.HasFlag("B"));
			Flags.AddFlag("Knock=2");
			Assert.True(Flags.HasFlag("Knock=2"));
			// Name=value sets a counter, and +n or -n adjusts it: 2+1=3, then 3-1=2. Matching is
			// on the exact text, so Knock=02 fails.
			Flags.AddFlag("Knock+1");
			Assert.True(Flags.HasFlag("Knock=3"));
			Flags.AddFlag("Knock-1");
			Assert.True(Flags.HasFlag("Knock=2"));
			Assert.False(Flags.HasFlag("Knock=02"));

			Flags.AddFlag("Order=2");
			// Traced: Order stays 0 when given 2, the pair takes it to 1 and then 2, a fresh 1
			// sets 1, and 3 after 1 drops it to 0.
			Assert.True(Flags.HasFlag("Order=0"));
			Flags.AddFlag("Order=1,Order=2");
			Assert.True(Flags.HasFlag("Order=2"));
			Flags.AddFlag("Order=1");
			Assert.True(Flags.HasFlag("Order=1"));
			Flags.AddFlag("Order=3");
			Assert.True(Flags.HasFlag("Order=0"));

			// Knock+1 is not a bare name, so nothing is deleted.
			Flags.DeleteFlag("Knock+1");
			Assert.True(Flags.HasFlag("Knock=2"));
			Flags.DeleteFlag("Knock,A");
			// After LoadData, the deletion of Knock and A still holds, and B and Order=0 are kept.
			Flags.LoadData();
			Assert.False(Flags.HasFlag("Knock=2") || Flags.HasFlag("A"));
			Assert.True(Flags.HasFlag("B") && Flags.HasFlag("Order=0"));
		}

		[Fact]
		public void Hint_LaterRowsWin_ARowWithFlagAndItemNeedsBoth_NoMatchUsesTheEmptyRows()
		{
			Restart("Main");
			Items.AddItem("Battery");
			// With only Battery held, the default row is used.
			Assert.Equal("Look at every wall of the room.", FirstHintLine());
			Flags.AddFlag("GotFlashlight");
			// With the flag set, the row needing both the flag and Battery wins.
			Assert.Equal("Select the battery, then tap the flashlight.", FirstHintLine());
			Items.DeleteItem("Battery");
			Items.AddItem("Gear");
			// Once Battery is swapped for Gear, a later row matches.
			Assert.Equal("The gear fits the dial in the shelf drawer.", FirstHintLine());
		}

		[Fact]
		public void Typing_ANewHintWhileALineTypesStopsTheOldTyper_EmptyHintAndStoryLinesLetTheTapAdvance()
		{
			Restart("Main");
			var hint = EscapeGameHintManager.Instance;
			hint.StartHint();
			Wait(0.5f);
			// Starting again 0.5 s into typing must stop the first typer, so later the first line
			// shows alone.
			hint.StartHint();
			Wait(0.7f);
			Tap("HintTapArea");
			Wait(1.5f);
			Assert.Equal("Look at every wall of the room.", Get<Text>("HintText").text);

			var hintData = ScriptableObject.CreateInstance<EscapeGameHintData>();
			// The first row is empty, and a tap moves past it to the next row.
			hintData.param.Add(new EscapeGameHintData.Param { Flag = "", Item = "", Contents = "" });
			hintData.param.Add(new EscapeGameHintData.Param { Flag = "", Item = "", Contents = "Next." });
			Loader.Set(hint, "hintData", hintData);
			hint.StartHint();
			Wait(0.5f);
			Tap("HintTapArea");
			Wait(0.5f);
			Assert.Equal("Next.", Get<Text>("HintText").text);

			var story = ScriptableObject.CreateInstance<EscapeGameStoryScript>();
			// The same empty-first-line case, for story talk lines.
			story.param.Add(new EscapeGameStoryScript.Param { GroupName = "Empty", Command = "Talk", Contents = "" });
			story.param.Add(new EscapeGameStoryScript.Param { GroupName = "Empty", Command = "Talk", Contents = "Next." });
			Loader.Set(EscapeGameStoryManager.Instance, "scriptData", story);
			EscapeGameStoryManager.Instance.StartScript("Empty");
			Wait(0.5f);
			Tap("StoryTapArea");
			Wait(0.5f);
			Assert.Equal("Next.", Get<Text>("StoryText").text);
		}

		/// <summary>
		/// Two seconds is long enough to type the first row used in these facts.
		/// </summary>
		private static string FirstHintLine()
		{
			EscapeGameHintManager.Instance.StartHint();
			Wait(2f);
			return Get<Text>("HintText").text;
		}

		[Fact]
		public void ErrorPaths_EmptyStoryGroup_EmptySlot_MovieNotPrepared()
		{
			var finished = false;
			Restart();
			// On the title no movie is prepared, so it neither plays nor calls back.
			AdManager.Instance.PlayMovieAds(() => finished = true);
			Wait(4f);
			Assert.False(finished);
			Assert.False(AdfurikunMovieRewardUtility.instance.IsPlaying);

			Restart("Main");
			EscapeGameStoryManager.Instance.StartScript("NoSuchGroup");
			// An unknown group shows no story.
			Assert.Null(Find("StoryBG"));

			Items.AddItem("Key");
			Items.RefreshSlot();
			Tap("ItemSlot1");
			// Tapping the empty slot 2 clears the selection of slot 1.
			Tap("ItemSlot2");
			Assert.False(Get<Image>("SelectedSlotFrame").enabled);
			Assert.Null(Items.GetSelectedItemData());
		}

		[Fact]
		public void Gimmicks_StartFromTheirSavedState_ASolvedOneIgnoresTaps()
		{
			Restart("Main");
			// State is saved before the popups open, so each gimmick must read it when it is
			// created.
			PlayerPrefsUtils.SaveList("DialGimmickCleared_DrawerDial_DialCleared", new List<int> { 2, 1, 3 });
			PlayerPrefsUtils.SaveList("ArrangeGimmickCleared_CabinetArrange_CabinetCleared", new List<int> { 0, -1, 1 });
			PreviewLabs.PlayerPrefs.SetBool("SequentialGimmickCleared_PanelLamps_PanelCleared", true);
			EscapeGamePopupManager.Instance.CreateBgPopup("DrawerPopup");
			EscapeGamePopupManager.Instance.CreateBgPopup("CabinetPopup");
			EscapeGamePopupManager.Instance.CreateBgPopup("PanelPopup");
			Wait(0.5f);
			// The dial starts at the solved 2,1,3 and ignores taps.
			Assert.Equal(new[] { "dial_2", "dial_1", "dial_3" }, new[] { SpriteOf("Reel1"), SpriteOf("Reel2"), SpriteOf("Reel3") });
			Tap("Reel1");
			Assert.Equal("dial_2", SpriteOf("Reel1"));
			Assert.Equal(0f, Get<Image>("GemSlot2").color.a);
			// Saved [0,-1,1] gives an empty slot 2 and a blue slot 3. Moving slot 1 into slot 2
			// saves [-1,0,1].
			Assert.Equal("gem_blue", SpriteOf("GemSlot3"));
			TapAll("GemSlot1", "GemSlot2");
			Assert.Contains("[-1,0,1]", Saved("ArrangeGimmickCleared_CabinetArrange_CabinetCleared"));
			Tap("Lamp1");
			// The solved panel ignores the lamp tap.
			Assert.Null(SpriteOf("Lamp1"));
		}

		[Fact]
		public void Saving_DictionariesListsAndItemDataRoundTripThroughTheFile_DeleteAllWipesEverything()
		{
			Restart(null);
			var param = new EscapeGameItemMaster.Param { ItemName = "Key", SpriteName = "item_key" };
			PlayerPrefsUtils.SaveDict("dict", new Dictionary<string, int> { { "a", 1 }, { "b", 2 } });
			PlayerPrefsUtils.SaveList("items", new List<EscapeGameItemManager.ItemData> { new EscapeGameItemManager.ItemData(param) });
			PlayerPrefsUtils.SaveClass(Define.PLAYERPREFS_KEY_SETTING, new SettingInfo { BgmVolume = 0.3f });

			// Restart drops the state held in memory, so the loads below come back through the
			// save folder.
			Restart(null);
			Assert.Equal(2, PlayerPrefsUtils.LoadDict<string, int>("dict")["b"]);
			var item = PlayerPrefsUtils.LoadList<EscapeGameItemManager.ItemData>("items").Single();
			Assert.Equal("item_key", item.ItemSpriteName);
			// IsTapGetItem comes back false, as the Param set nothing for it.
			Assert.False(item.IsTapGetItem);
			Assert.Equal(0.3f, PlayerPrefsUtils.LoadClass<SettingInfo>(Define.PLAYERPREFS_KEY_SETTING).BgmVolume);

			PreviewLabs.PlayerPrefs.DeleteAll();
			Restart(null);
			// After DeleteAll a missing class loads as null, and a missing list or dict loads
			// empty.
			Assert.Null(PlayerPrefsUtils.LoadClass<SettingInfo>(Define.PLAYERPREFS_KEY_SETTING));
			Assert.Empty(PlayerPrefsUtils.LoadList<int>("items"));
			Assert.Empty(PlayerPrefsUtils.LoadDict<string, int>("dict"));
		}
	}
}
