/*
 * Tracks the player's inventory: a master list built from the item master asset, an owned list
 * saved to PlayerPrefs, and a row of slot images that show owned items in list order. Slot taps
 * select a slot, open a popup for the selected item, or close that popup again. AddItem and
 * DeleteItem change and save the owned list, and RefreshSlot redraws the slots from it. Initialize
 * must run before AddItem or ShowItemPopup, since both look names up in the master list it builds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using EscapeGame.Common;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;

namespace EscapeGame
{
    public class EscapeGameItemManager : SingletonMonoBehaviour<EscapeGameItemManager>
    {
        /// <summary>
        /// A copy of one master row. It is marked Serializable and is stored as part of the owned
        /// list by SaveData.
        /// </summary>
        [Serializable]
        public class ItemData
        {
            [SerializeField]
            private string itemName = default(string);

            [SerializeField]
            private string itemSpriteName = default(string);

            [SerializeField]
            private string combinableItemName = default(string);

            [SerializeField]
            private string combinedItemName = default(string);

            [SerializeField]
            private string tapGetItemName = default(string);

            [SerializeField]
            private string tapGetItemTriggerFlag = default(string);

            public ItemData(EscapeGameItemMaster.Param excel)
            {
                itemName = excel.ItemName;
                itemSpriteName = excel.SpriteName;
                combinableItemName = excel.CombinableItemName;
                combinedItemName = excel.CombinedItemName;
                tapGetItemName = excel.TapGetItemName;
                tapGetItemTriggerFlag = excel.TapGetItemTriggerFlag;
            }

            public string ItemName
            {
                get
                {
                    return itemName;
                }
            }

            public string ItemSpriteName
            {
                get
                {
                    return itemSpriteName;
                }
            }

            public string CombinableItemName
            {
                get
                {
                    return combinableItemName;
                }
            }

            public string CombinedItemName
            {
                get
                {
                    return combinedItemName;
                }
            }

            public string TapGetItemName
            {
                get
                {
                    return tapGetItemName;
                }
            }

            public string TapGetItemTriggerFlag
            {
                get
                {
                    return tapGetItemTriggerFlag;
                }
            }

            public bool IsTapGetItem
            {
                get
                {
                    return !string.IsNullOrEmpty(tapGetItemName);
                }
            }

            public bool IsCombinableItem
            {
                get
                {
                    return !string.IsNullOrEmpty(combinableItemName);
                }
            }

            /// <summary>
            /// Loads from Resources on every access, at "ITEM/key" for sprite name "key", and
            /// yields null when no such sprite exists.
            /// </summary>
            public Sprite ItemSprite
            {
                get
                {
                    return Resources.Load<Sprite>(string.Format("ITEM/{0}", itemSpriteName));
                }
            }
        }

        ////EscapeGameMasterのScriptableObject
        [SerializeField]
        private EscapeGameItemMaster escapeGameItemMaster = default(EscapeGameItemMaster);

        [SerializeField]
        private Image[] itemSlotImageArray = default(Image[]);

        [SerializeField]
        private Image selectedItemSlotImage = default(Image);

        [SerializeField]
        private EscapeGameItemPopupController itemPopupPrefab = default(EscapeGameItemPopupController);

        /// <summary>
        /// The most recently created item popup; it is cleared only when its slot is tapped again.
        /// </summary>
        private EscapeGameItemPopupController itemPopupController = default(EscapeGameItemPopupController);

        //アイテムマスターのリスト
        private List<ItemData> itemMasterList = new List<ItemData>();

        //所持アイテムのリスト
        private List<ItemData> ownedItemList = new List<ItemData>();

        /// <summary>
        /// Slot i shows item i. AddItem does not check for duplicates, so one item can fill several
        /// slots.
        /// </summary>
        public List<ItemData> OwnedItemList
        {
            get
            {
                return ownedItemList;
            }
        }

        //選択中のアイテムスロットIndex
        private int selectedSlotIndex = -1;

        public void Initialize()
        {
            // Loads the owned list first. Its entries are separate objects from the master list
            // built below, so the two are matched by name only.
            LoadData();

            itemMasterList.Clear();
            foreach (EscapeGameItemMaster.Param item in escapeGameItemMaster.param)
            {
                itemMasterList.Add(new ItemData(item));
            }

            for (int i = 0; i < itemSlotImageArray.Length; i++)
            {
                // The lambda needs its own copy, because every iteration of the for loop shares i;
                // without it, every handler would see the final value.
                int index = i;
                Image itemSlotImage = itemSlotImageArray[i];
                //タップされた時の処理
                itemSlotImage.OnPointerClickAsObservable()
                    .Subscribe(x =>
                    {
                        //そのスロットにアイテムが存在していれば
                        if (index < ownedItemList.Count)
                        {
                            //既に同じスロットが開かれていれば閉じる
                            if (itemPopupController != null && index == selectedSlotIndex)
                            {
                                // A second tap on the slot whose popup is open closes the popup
                                // and clears the selection.
                                itemPopupController.Close();
                                itemPopupController = null;
                                SelectItemSlot(-1);
                                RefreshSlot();
                            }
                            //すでに選ばれているスロットだったらコントロールポップアップをだす
                            else if (index == selectedSlotIndex)
                            {
                                ItemData itemData = GetSelectedItemData();
                                if (itemData != null)
                                {
                                    // Tapping the already-selected slot opens its popup, marked as
                                    // not newly acquired.
                                    ShowItemPopup(itemData.ItemName, false);
                                }
                            }
                            else
                            {
                                // Tapping a different slot only moves the highlight; an open popup
                                // stays open.
                                SelectItemSlot(index);
                            }
                        }
                        else
                        {
                            // Tapping an empty slot clears the selection.
                            SelectItemSlot(-1);
                        }
                    });
            }
        }

        public void AddItem(string itemName)
        {
            // An unknown name adds nothing, but the list is still saved.
            ItemData item = itemMasterList.FirstOrDefault(x => x.ItemName.Equals(itemName));
            if (item != null)
            {
                ownedItemList.Add(item);
            }

            // Slot images are not redrawn here; they change only when RefreshSlot runs.
            SaveData();

            ShowOwnedItems();
        }

        public void DeleteItem(string itemName)
        {
            // Removes every copy with that name. The selection is cleared because later items
            // shift into lower slots.
            ownedItemList.RemoveAll(x => x.ItemName.Equals(itemName));

            //スロットもクリアしておく
            selectedSlotIndex = -1;
            SelectItemSlot(-1);

            SaveData();
            RefreshSlot();

            ShowOwnedItems();
        }

        public void RefreshSlot()
        {
            for (int i = 0; i < itemSlotImageArray.Length; i++)
            {
                Image itemSlotImage = itemSlotImageArray[i];
                // Items beyond the number of slots are kept but not shown; slots beyond the end of
                // the list are blanked.
                if (i < ownedItemList.Count)
                {
                    Sprite itemSprite = ownedItemList[i].ItemSprite;
                    itemSlotImage.sprite = itemSprite;
                }
                else
                {
                    itemSlotImage.sprite = null;
                }
            }
        }

        /// <summary>
        /// -1 hides the highlight. Any other value indexes the slot array, so it must be a valid
        /// slot index.
        /// </summary>
        public void SelectItemSlot(int selectedItemSlotIndex)
        {
            this.selectedSlotIndex = selectedItemSlotIndex;

            //クリア
            if (selectedSlotIndex == -1)
            {
                selectedItemSlotImage.enabled = false;
            }
            else
            {
                selectedItemSlotImage.enabled = true;
                selectedItemSlotImage.transform.position = itemSlotImageArray[selectedSlotIndex].transform.position;
            }
        }

        public RectTransform GetNextSlotTr()
        {
            for (int i = 0; i < itemSlotImageArray.Length; i++)
            {
                Image itemSlotImage = itemSlotImageArray[i];
                // Finds the first slot with no sprite. After RefreshSlot this is the slot at index
                // ownedItemList.Count, though an owned item whose sprite fails to load also counts
                // as empty. Returns null when every slot is filled.
                if (itemSlotImage.sprite == null)
                {
                    return itemSlotImage.GetComponent<RectTransform>();
                }
            }

            return null;
        }

        public ItemData GetSelectedItemData()
        {
            if (selectedSlotIndex != -1)
            {
                // Relies on the selection being below the owned count, which slot taps and
                // DeleteItem maintain.
                return ownedItemList[selectedSlotIndex];
            }

            return null;
        }

        public bool IsSpcifiedItemSelected(string itemName)
        {
            ItemData itemData = GetSelectedItemData();
            if (itemData != null)
            {
                return itemName.Equals(itemData.ItemName);
            }

            return false;
        }

        /// <summary>
        /// Compares by name, so loaded copies and master copies count the same.
        /// </summary>
        public bool HasItem(string itemName)
        {
            return ownedItemList.Any(x => x.ItemName.Equals(itemName));
        }

        public void ShowItemPopup(string itemName, bool isNew = true)
        {
            ItemData item = itemMasterList.FirstOrDefault(x => x.ItemName.Equals(itemName));

            if (item != null)
            {
                // Each call creates a new popup under the item popup holder and overwrites the
                // stored reference.
                itemPopupController = Instantiate(itemPopupPrefab, EscapeGameHolderManager.Instance.ItemPopupHolderTr, false);
                itemPopupController.transform.localPosition = Vector3.zero;
                itemPopupController.Show(item, isNew);
            }
        }

        public void SaveData()
        {
            PlayerPrefsUtils.SaveList<ItemData>(Define.PLAYERPREFS_KEY_ITEM, ownedItemList);
        }

        public void LoadData()
        {
            // Replaces the list, then redraws the slots to match.
            ownedItemList = PlayerPrefsUtils.LoadList<ItemData>(Define.PLAYERPREFS_KEY_ITEM);

            RefreshSlot();
            ShowOwnedItems();
        }

        public void ShowOwnedItems()
        {
        }
    }
}
