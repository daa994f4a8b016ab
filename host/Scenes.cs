using System.IO;
using EscapeGame;
using EscapeGame.Common;
using NendUnityPlugin.AD;
using UnityEngine;
using UnityEngine.UI;
using static EscapeGameHost.Loader;

namespace EscapeGameHost
{
	/// <summary>
	/// The scenes, prefabs and assets that the scripts load, built in code in place of scene files.
	/// </summary>
	public static class Scenes
	{
		private static EscapeGameStoryScript storyScript;
		private static EscapeGameHintData hintData;
		private static EscapeGameItemMaster itemMaster;
		private static GameObject itemPopupPrefab;
		private static GameObject tapEffectPrefab;

		/// <summary>Registers everything with the engine; the world must be fresh.</summary>
		public static void Register()
		{
			Clear();
			storyScript = LoadData<EscapeGameStoryScript>();
			hintData = LoadData<EscapeGameHintData>();
			itemMaster = LoadData<EscapeGameItemMaster>();
			foreach (var item in itemMaster.param)
			{
				EngineLoop.RegisterAsset("ITEM/" + item.SpriteName, Sprite(item.SpriteName));
			}
			EngineLoop.RegisterAsset("BG/room_intro", Sprite("room_intro"));
			EngineLoop.RegisterAsset("SE/se_door", Clip("se_door"));
			var bgm = ScriptableObject.CreateInstance<BgmDataScriptableObject>();
			Set(bgm, "bgm", "bgm_main", "introLength", 4f, "endLength", 20f);
			EngineLoop.RegisterAsset("BGM/bgm_main", bgm);

			RegisterAdManager();
			RegisterPopups();
			itemPopupPrefab = EngineLoop.Prefab("ItemPopup", go =>
			{
				AddImage(go, "item_popup_frame");
				go.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 400);
				AddAnimator(go, null, "Show", "Hide");
				Add<EscapeGameItemPopupController>(go,
					"itemImage", Img("ItemImage", go.transform, null),
					"closeButton", Btn("ItemCloseButton", go.transform, "btn_close", 150, 150));
			});
			tapEffectPrefab = EngineLoop.Prefab("TapEffect", go =>
			{
				AddImage(go, "tap_ring");
				AddAnimator(go, "Tap", "Tap");
			});

			EngineLoop.RegisterScene("Title", BuildTitle);
			EngineLoop.RegisterScene("Main", BuildMain);
			EngineLoop.RegisterScene("Ending", BuildEnding);
		}

		private static T LoadData<T>() where T : ScriptableObject, new()
		{
			var data = ScriptableObject.CreateInstance<T>();
			JsonUtility.FromJsonOverwrite(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "Data", typeof(T).Name + ".json")), data);
			return data;
		}

		private static void RegisterAdManager()
		{
			var adfurikunBanner = EngineLoop.Prefab("AdfurikunBanner", go => { });
			var header = EngineLoop.Prefab("NendBannerHeader", go => go.AddComponent<NendAdBanner>());
			var footer = EngineLoop.Prefab("NendBannerFooter", go => go.AddComponent<NendAdBanner>());
			var interstitial = EngineLoop.Prefab("NendInterstitial", go => go.AddComponent<NendAdInterstitial>());
			EngineLoop.RegisterAsset("AdManager", EngineLoop.Prefab("AdManager", go => Add<AdManager>(go,
				"adfurikunBannerPrefabTr", adfurikunBanner,
				"nendBannerHeaderPrefabTr", header,
				"nendBannerFooterPrefabTr", footer,
				"nendInterstitialPrefabTr", interstitial)));
		}

		private static void BuildTitle()
		{
			var canvas = Node("TitleCanvas", null).transform;
			Img("TitleLogo", canvas, "title_logo", 0, 300);
			var newGame = Btn("NewGameButton", canvas, "btn_new_game", 0, -100);
			var continueGame = Btn("ContinueButton", canvas, "btn_continue", 0, -220);
			var credit = Btn("CreditButton", canvas, "btn_credit", -200, -500);
			var sound = Btn("SoundButton", canvas, "btn_sound_on", 200, -500);
			var deletePopup = Img("DeleteSavePopup", canvas, "popup_delete_save");
			var creditPopup = Img("CreditPopup", canvas, "popup_credit");
			Node("FlagManager", null).AddComponent<EscapeGameFlagManager>();
			Add<EscapeGameTitleManager>(Node("TitleManager", null),
				"newGameButton", newGame,
				"continueButton", continueGame,
				"creditButton", credit,
				"confirmDeleteSavePopupTr", deletePopup,
				"deleteSaveButton", Btn("DeleteSaveButton", deletePopup.transform, "btn_delete", -120, -100),
				"cancelToDeleteSaveButton", Btn("CancelDeleteButton", deletePopup.transform, "btn_cancel", 120, -100),
				"creditPopupTr", creditPopup,
				"otherAppButton1", Btn("OtherApp1Button", creditPopup.transform, "btn_other_app1", 0, 100),
				"otherAppButton2", Btn("OtherApp2Button", creditPopup.transform, "btn_other_app2", 0, 0),
				"valritraHpButton", Btn("HomepageButton", creditPopup.transform, "btn_homepage", 0, -100),
				"closeCreditPopupButton", Btn("CloseCreditButton", creditPopup.transform, "btn_close", 0, -250),
				"soundButton", sound,
				"soundOnSprite", "btn_sound_on",
				"soundOffSprite", "btn_sound_off");
		}

		private static void BuildMain()
		{
			var canvas = Node("MainCanvas", null).transform;
			var stage = Node("Stage", canvas).transform;
			var room1 = new[] { Img("Room1_North", stage, "bg_room1_north"), Img("Room1_East", stage, "bg_room1_east"), Img("Room1_South", stage, "bg_room1_south"), Img("Room1_West", stage, "bg_room1_west") };
			var room2 = new[] { Img("Room2_Front", stage, "bg_room2_front"), Img("Room2_Back", stage, "bg_room2_back") };
			BuildRoomObjects(room1, room2);
			var popupHolder = Node("PopupHolder", canvas);

			var turnLeft = TapArea("TurnLeftButton", canvas, -300, 0);
			var turnRight = TapArea("TurnRightButton", canvas, 300, 0);
			var hintButton = Btn("HintButton", canvas, "btn_hint", 280, 560);
			var itemBar = Node("ItemBar", canvas, 0, -550).transform;
			var slots = new Image[6];
			for (int i = 0; i < slots.Length; i++)
			{
				slots[i] = Img("ItemSlot" + (i + 1), itemBar, null, -250 + 100 * i, 0);
				slots[i].GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
			}
			var selectedFrame = Img("SelectedSlotFrame", itemBar, "slot_frame");
			selectedFrame.enabled = false;
			var itemPopupHolder = Node("ItemPopupHolder", canvas);
			var moviePopup = Img("WatchMoviePopup", canvas, "popup_watch_movie");

			var hintBG = Img("HintBG", canvas, "hint_window");
			var hintMessageBG = Img("HintMessageBG", hintBG.transform, "message_window", 0, -300);
			var hintText = Node("HintText", hintMessageBG.transform).AddComponent<Text>();
			var hintTapArea = Img("HintTapArea", hintBG.transform, null);
			hintTapArea.color = new Color(1, 1, 1, 0);

			var storyBG = Img("StoryBG", canvas, "story_window");
			var storyBgImage = Img("StoryBgImage", storyBG.transform, null);
			var blackFilter = Black("BlackFilter", storyBG.transform);
			var messageBG = Img("StoryMessageBG", storyBG.transform, "message_window", 0, -300);
			var storyText = Node("StoryText", messageBG.transform).AddComponent<Text>();
			var storyFade = Black("StoryFade", storyBG.transform);
			var storyTapArea = Img("StoryTapArea", storyBG.transform, null);
			storyTapArea.color = new Color(1, 1, 1, 0);

			var effectBG = Img("EffectBG", canvas, null);
			effectBG.color = new Color(1, 1, 1, 0);
			var effectFade = Black("EffectFade", effectBG.transform);
			var effectTapArea = Img("EffectTapArea", effectBG.transform, null);
			effectTapArea.color = new Color(1, 1, 1, 0);
			Add<TapEffectManager>(Node("TapEffectLayer", canvas), "tapEffectPrefab", tapEffectPrefab);

			var managers = Node("Managers", null).transform;
			Add<EscapeGameFlagManager>(Node("FlagManager", managers), "counterFlagList", new object[]
			{
				new object[] { "flagName", "Knock" },
				new object[] { "flagName", "Order", "isSequential", true },
			});
			Add<EscapeGameItemManager>(Node("ItemManager", managers),
				"escapeGameItemMaster", itemMaster,
				"itemSlotImageArray", slots,
				"selectedItemSlotImage", selectedFrame,
				"itemPopupPrefab", itemPopupPrefab);
			Add<EscapeGameStageManager>(Node("StageManager", managers), "bgGroupList", new object[]
			{
				new object[] { "bgGroupName", "Room1", "bgTrArray", room1 },
				new object[] { "bgGroupName", "Room2", "bgTrArray", room2 },
			});
			Add<EscapeGameHolderManager>(Node("HolderManager", managers), "popupHolderTr", popupHolder, "itemPopupHolderTr", itemPopupHolder);
			Node("PopupManager", managers).AddComponent<EscapeGamePopupManager>();
			Add<EscapeGameHintManager>(Node("HintManager", managers),
				"hintData", hintData,
				"hintBGImage", hintBG,
				"tapAreaImage", hintTapArea,
				"messageBGImage", hintMessageBG,
				"messageText", hintText);
			Add<EscapeGameStoryManager>(Node("StoryManager", managers),
				"scriptData", storyScript,
				"storyBGImage", storyBG,
				"tapAreaImage", storyTapArea,
				"bgImage", storyBgImage,
				"messageBGImage", messageBG,
				"messageText", storyText,
				"fadeImage", storyFade,
				"blackFilterImage", blackFilter,
				"characterSound", "se_character",
				"textSkipSound", "se_text_skip");
			Add<EscapeGameEffectManager>(Node("EffectManager", managers), "effectBGImage", effectBG, "tapAreaImage", effectTapArea, "fadeImage", effectFade);
			Add<EscapeGameManager>(Node("GameSceneManager", managers),
				"turnLeftButton", turnLeft,
				"turnRightButton", turnRight,
				"hintButton", hintButton,
				"closeConfirmMovieButton", Btn("CloseMovieButton", moviePopup.transform, "btn_close", 0, -200),
				"watchMoviewButton", Btn("WatchMovieButton", moviePopup.transform, "btn_watch_movie", 0, 0),
				"confirmWatchMoviePopupTr", moviePopup);
		}

		private static void BuildRoomObjects(Image[] room1, Image[] room2)
		{
			EventObject("Door", room1[0], Ev(0, "door_open", "DoorUnlocked", null, EventTypeEnum.Script, "Escape"),
				Ev(1, "door_closed", "Knock=3", "Key", EventTypeEnum.None, null, "DoorUnlocked", "Knock", "Key"),
				Ev(2, "door_closed", null, null, EventTypeEnum.None, null, "Knock+1"));
			EventObject("Shelf", room1[1], Ev(0, "shelf", null, null, EventTypeEnum.BgPopup, "ShelfPopup"));
			EventObject("Picture", room1[2], Ev(0, "picture", null, null, EventTypeEnum.Script, "Picture"));
			EventObject("StarLeft", room1[2], Ev(0, "star", null, null, EventTypeEnum.None, null, "Order=1"));
			EventObject("StarMiddle", room1[2], Ev(0, "star", null, null, EventTypeEnum.None, null, "Order=2"));
			EventObject("StarRight", room1[2], Ev(0, "star", null, null, EventTypeEnum.None, null, "Order=3"));
			EventObject("Safe", room1[2], Ev(0, "safe_open", "GotGear", null, EventTypeEnum.None, null),
				Ev(1, "safe_closed", "Order=3", null, EventTypeEnum.GetItem, "Gear", "GotGear"),
				Ev(2, "safe_closed", null, null, EventTypeEnum.Script, "SafeLocked"));
			EventObject("StairsDown", room1[3], Ev(0, "stairs_down", null, null, EventTypeEnum.MoveStage, "Room2##0"));
			EventObject("StairsUp", room2[0], Ev(0, "stairs_up", null, null, EventTypeEnum.MoveStage, "Room1##3"));
			EventObject("Cabinet", room2[0], Ev(0, "cabinet", null, null, EventTypeEnum.BgPopup, "CabinetPopup"));
			EventObject("Panel", room2[1], Ev(0, "panel", null, null, EventTypeEnum.BgPopup, "PanelPopup"));
			EventObject("DarkCorner", room2[1], Ev(0, "corner", "FoundEnvelope", null, EventTypeEnum.None, null),
				Ev(1, "corner_lit", null, "LitFlashlight", EventTypeEnum.GetItem, "Envelope", "FoundEnvelope"),
				Ev(2, null, null, null, EventTypeEnum.Script, "TooDark"));
		}

		private static void RegisterPopups()
		{
			Popup("ShelfPopup", "ShelfBack", popup =>
			{
				EventObject("ShelfBox", popup, Ev(0, "box_empty", "GotFlashlight", null, EventTypeEnum.None, null),
					Ev(1, "box_flashlight", null, null, EventTypeEnum.GetItem, "Flashlight", "GotFlashlight"));
				EventObject("ShelfDrawer", popup, Ev(0, "drawer", null, null, EventTypeEnum.ReplaceBgPopup, "DrawerPopup"));
			});
			Popup("DrawerPopup", "DrawerBack", popup =>
			{
				var dial = Node("DrawerDial", popup);
				Add<EscapeGameDialGimmickController>(dial,
					"reelDataArray", new object[]
					{
						new object[] { "reelImage", Img("Reel1", dial.transform, null, -100, 0) },
						new object[] { "reelImage", Img("Reel2", dial.transform, null, 0, 0) },
						new object[] { "reelImage", Img("Reel3", dial.transform, null, 100, 0), "triggerSelectedItemName", "Gear", "newFlagName", "GearSet" },
					},
					"reelSpriteDataArray", new object[] { new object[] { "spriteArray", new object[] { "dial_0", "dial_1", "dial_2", "dial_3" } } },
					"reelTapSound", "se_dial",
					"answerIndexString", "213",
					"correctSound", "se_correct",
					"eventType", EventTypeEnum.GetItem,
					"eventContents", "Key",
					"newFlagName", "DialCleared");
			});
			Popup("CabinetPopup", "CabinetBack", popup =>
			{
				var arrange = Node("CabinetArrange", popup);
				Add<EscapeGameArrangeGimmickController>(arrange,
					"slotDataArray", new object[]
					{
						new object[] { "slotImage", Img("GemSlot1", arrange.transform, null, -100, 0) },
						new object[] { "slotImage", Img("GemSlot2", arrange.transform, null, 0, 0) },
						new object[] { "slotImage", Img("GemSlot3", arrange.transform, null, 100, 0) },
					},
					"slotSpriteDataArray", new object[] { new object[] { "spriteArray", new object[] { "gem_red", "gem_blue", "gem_green" } } },
					"elementDataArray", new object[] { new object[0], new object[0], new object[] { "triggerSelectedItemName", "Gem", "newFlagName", "GemSet" } },
					"elementTapSound", "se_gem",
					"answerIndexArray", new object[] { 1, 0, 2 },
					"correctSound", "se_correct",
					"eventType", EventTypeEnum.GetItem,
					"eventContents", "Battery",
					"newFlagName", "CabinetCleared");
			});
			Popup("PanelPopup", "PanelBack", popup =>
			{
				var lamps = Node("PanelLamps", popup);
				Add<EscapeGameSequentialGimmickController>(lamps,
					"elementArray", new object[]
					{
						new object[] { "elementImage", Img("Lamp1", lamps.transform, null, -100, 0), "onSprite", "lamp_on" },
						new object[] { "elementImage", Img("Lamp2", lamps.transform, null, 0, 0), "onSprite", "lamp_on" },
						new object[] { "elementImage", Img("Lamp3", lamps.transform, null, 100, 0), "onSprite", "lamp_on" },
					},
					"isAutoOff", true,
					"isLockedWhenAutoOff", true,
					"elementTapSound", "se_lamp",
					"answerIndexArray", new object[] { 2, 0, 1 },
					"correctSound", "se_correct",
					"eventType", EventTypeEnum.GetItem,
					"eventContents", "Gem",
					"newFlagName", "PanelCleared");
			});
		}

		/// <summary>A close-up popup prefab at Resources "BGPopup/NAME", with its back button.</summary>
		private static void Popup(string name, string backButtonName, System.Action<Transform> content)
		{
			EngineLoop.RegisterAsset("BGPopup/" + name, EngineLoop.Prefab(name, go =>
			{
				AddImage(go, name.ToLowerInvariant());
				AddAnimator(go, null, "Show", "Hide");
				content(go.transform);
				Add<EscapeGamePopupController>(go, "backButton", Btn(backButtonName, go.transform, "btn_back", 0, -450));
			}));
		}

		private static void BuildEnding()
		{
			var canvas = Node("EndingCanvas", null).transform;
			Img("EndingPicture", canvas, "ending_picture", 0, 200);
			var errorPopup = Img("TwitterErrorPopup", canvas, "popup_error");
			var errorText = Node("TwitterErrorText", errorPopup.transform).AddComponent<Text>();
			Add<EscapeGameEndingManager>(Node("EndingManager", null),
				"tweetButton", Btn("TweetButton", canvas, "btn_tweet", -200, -300),
				"reviewButton", Btn("ReviewButton", canvas, "btn_review", 200, -300),
				"toTitleButton", Btn("ToTitleButton", canvas, "btn_to_title", 0, -450),
				"twitterErrorPopupTr", errorPopup,
				"twitterErrorText", errorText,
				"twitterErrorCloseButton", Btn("TwitterErrorCloseButton", errorPopup.transform, "btn_close", 0, -150),
				"tweetTexture", new Texture2D(64, 64));
		}

		/// <summary>An invisible button: a GraphicCast takes the taps and draws nothing.</summary>
		private static Button TapArea(string name, Transform parent, float x, float y)
		{
			var go = Node(name, parent, x, y);
			go.AddComponent<GraphicCast>();
			return Add<ButtonClickedSound>(go, "clickedAudioClip", "se_click").GetComponent<Button>();
		}

		private static Image Black(string name, Transform parent)
		{
			var image = Img(name, parent, null);
			image.color = new Color(0, 0, 0, 0);
			return image;
		}

		private static void EventObject(string name, Component parent, params object[][] events)
		{
			Add<EscapeGameEventObjectController>(Node(name, parent.transform), "eventList", events);
		}

		private static object[] Ev(int priority, string sprite, string triggerFlag, string triggerItem, EventTypeEnum type, string contents,
			string newFlag = null, string removeFlag = null, string removeItem = null)
		{
			return new object[]
			{
				"priority", priority, "imageSprite", sprite, "triggerFlagName", triggerFlag, "triggerSelectedItemName", triggerItem,
				"eventType", type, "eventContents", contents, "newFlagName", newFlag, "removeFlagName", removeFlag, "removeItemName", removeItem,
			};
		}
	}
}
