/*
 * Runs a slot-arrangement puzzle in which each slot shows one element sprite or is empty. Tapping
 * a filled slot lifts it as the selection, and tapping another slot then swaps or moves the two
 * entries. Tapping an empty slot with nothing selected inserts an element whose trigger item is
 * selected in the inventory. currentElementIndexList holds an element index per slot, or -1 for
 * empty. Every change redraws the slots, compares the list with answerIndexArray and saves it to
 * PlayerPrefs. A match calls Clear, which sets isClear to ignore later taps and fires the
 * configured event and flag changes; isClear is recomputed from the saved list, so a solved puzzle
 * stays locked after reload.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;
using System.Collections.Generic;
using EscapeGame.Common;
using UnityEngine.EventSystems;

namespace EscapeGame
{
    /// <summary>
    /// 配置ギミック
    /// </summary>
    public class EscapeGameArrangeGimmickController : MonoBehaviour
    {
        [SerializeField]
        private SlotData[] slotDataArray;

        [SerializeField]
        private SlotSpriteData[] slotSpriteDataArray;
        
        [SerializeField]
        private ElementData[] elementDataArray;

        [SerializeField]
        private AudioClip elementTapSound;

        /// <summary>
        /// Expected element index per slot, compared position by position; -1 requires that slot to
        /// be empty. Only the first answerIndexArray.Length slots are checked.
        /// </summary>
        [SerializeField]
        private int[] answerIndexArray;

        [SerializeField]
        private AudioClip correctSound;

        // クリア時のイベント

        [SerializeField]
        private EventTypeEnum eventType;

        /// <summary>
        /// Argument for the event chosen by eventType, passed as a script, popup, item or stage
        /// name depending on the case.
        /// </summary>
        [SerializeField]
        private string eventContents;

        /// <summary>
        /// Added as a flag on clear and also part of the save key, so changing it starts from a
        /// fresh default arrangement.
        /// </summary>
        [SerializeField]
        private string newFlagName;

        [SerializeField]
        private string removeFlagName;
        
        // 以下プライベート 
        
        private List<int> currentElementIndexList = new List<int>();

        /// <summary>
        /// Once true, the Where filter on every slot's click stream drops all taps.
        /// </summary>
        private bool isClear;

        /// <summary>
        /// Index of the lifted slot, or -1 when nothing is selected.
        /// </summary>
        private int selectedSlotIndex = -1;

        private void Start()
        {
            // Initialize runs one frame after Start, so other objects' Start methods for this
            // frame have finished before it reads flags through ElementData.IsEnable.
            Observable.NextFrame().Subscribe(x =>
            {
                Initialize();
            });
        }

        private void Initialize()
        {
            currentElementIndexList = LoadCurrentElementIndexList();
            isClear = IsAnswerCorrect();

            for (int i = 0; i < slotDataArray.Length; i++)
            {
                SlotData slotData = slotDataArray[i];
                slotData.Initialize();

                // Copied so each click handler captures its own slot index rather than the shared
                // loop variable.
                int tempIndex = i;
                // A slot's sprite set is indexed by element index, so each set needs a sprite for
                // every element that can land in that slot.
                SlotSpriteData spriteSetData = slotSpriteDataArray[slotData.SpriteSetIndex];

                int tempCurrentElementIndex = currentElementIndexList[i];

                bool isVisible = false;
                // An empty slot keeps whatever sprite it had and is only made transparent.
                if (tempCurrentElementIndex != -1)
                {
                    slotData.SlotImage.sprite = spriteSetData.SpriteArray[tempCurrentElementIndex];
                    isVisible = elementDataArray[tempCurrentElementIndex].IsEnable;
                }
                slotData.SetVisible(isVisible);

                slotData.SlotImage.OnPointerClickAsObservable().Where(x => !isClear).Subscribe(x =>
                {
                    // Reread on every tap, because swaps and inserts change the list after the
                    // handler was created.
                    tempCurrentElementIndex = currentElementIndexList[tempIndex];

                    if (tempCurrentElementIndex == -1)
                    {
                        // 空欄

                        if (selectedSlotIndex != -1)
                        {
                            // 他で選択中なら入れ替え

                            int prevIndex = currentElementIndexList[selectedSlotIndex];
                            // Moves the selected element into this empty slot. For example, with
                            // slot 0 selected holding element 2 and empty slot 3 tapped, the list
                            // becomes list[0] = -1 and list[3] = 2.
                            currentElementIndexList[selectedSlotIndex] = tempCurrentElementIndex;
                            currentElementIndexList[tempIndex] = prevIndex;

                            RefreshAllSlotImages();
                            DeselectAllSlots();

                            if (IsAnswerCorrect())
                            {
                                if (correctSound != null)
                                {
                                    SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(correctSound);
                                }

                                Clear();
                            }
                            else if (elementTapSound != null)
                            {
                                SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(elementTapSound);
                            }

                            SaveCurrentElementIndexList();
                        }
                        else
                        {
                            // 所持アイテムから差し込む
                            for (int j = 0; j < elementDataArray.Length; j++)
                            {
                                // Only the first element whose trigger item is currently selected
                                // is inserted, because the loop breaks after it. If no element
                                // matches, the tap changes nothing.
                                ElementData elementData = elementDataArray[j];
                                if (!string.IsNullOrEmpty(elementData.TriggerSelectedItemName) && SingletonMonoBehaviour<EscapeGameItemManager>.Instance.IsSpcifiedItemSelected(elementData.TriggerSelectedItemName))
                                {
                                    // Adding the element's flag makes its IsEnable true, so the
                                    // redraw shows it; the trigger item is then removed from the
                                    // inventory.
                                    SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.AddFlag(elementData.NewFlagName);
                                    SingletonMonoBehaviour<EscapeGameItemManager>.Instance.DeleteItem(elementData.TriggerSelectedItemName);

                                    currentElementIndexList[tempIndex] = j;
                                    selectedSlotIndex = -1;

                                    RefreshAllSlotImages();

                                    DeselectAllSlots();

                                    if (IsAnswerCorrect())
                                    {
                                        if (correctSound != null)
                                        {
                                            SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(correctSound);
                                        }

                                        Clear();
                                    }
                                    else
                                    {
                                        if (elementTapSound != null) { SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(elementTapSound); }
                                    }

                                    SaveCurrentElementIndexList();

                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // 埋まっている

                        if (selectedSlotIndex == tempIndex)
                        {
                            // 選択中なら解除
                            DeselectAllSlots();

                            // Tapping the lifted slot again only lowers it; the list is unchanged,
                            // so nothing is saved.
                            if (elementTapSound != null) { SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(elementTapSound); }
                        }
                        else if (selectedSlotIndex != -1)
                        {
                            // 他で選択中なら入れ替え

                            int prevIndex = currentElementIndexList[selectedSlotIndex];
                            // Swaps two filled slots. For example, [0,1,2] with slot 0 selected
                            // and slot 2 tapped becomes [2,1,0].
                            currentElementIndexList[selectedSlotIndex] = tempCurrentElementIndex;
                            currentElementIndexList[tempIndex] = prevIndex;

                            RefreshAllSlotImages();

                            DeselectAllSlots();

                            if (IsAnswerCorrect())
                            {
                                if (correctSound != null)
                                {
                                    SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(correctSound);
                                }

                                Clear();
                            }
                            else
                            {
                                if (elementTapSound != null) { SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(elementTapSound); }
                            }

                            SaveCurrentElementIndexList();
                        }
                        else
                        {
                            // 選択対象がなければ選択状態に

                            slotData.SetSelected(true);
                            // Selecting only moves the slot image and leaves the list unchanged,
                            // so nothing is saved.
                            selectedSlotIndex = tempIndex;

                            if (elementTapSound != null) { SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(elementTapSound); }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Redraws every slot from currentElementIndexList; a placed element whose IsEnable is
        /// false stays hidden.
        /// </summary>
        private void RefreshAllSlotImages()
        {
            for (int i = 0; i < slotDataArray.Length; i++)
            {
                SlotData slotData = slotDataArray[i];
                SlotSpriteData spriteSetData = slotSpriteDataArray[slotData.SpriteSetIndex];

                int tempCurrentElementIndex = currentElementIndexList[i];

                bool isVisible = false;
                if (tempCurrentElementIndex != -1)
                {
                    slotData.SlotImage.sprite = spriteSetData.SpriteArray[tempCurrentElementIndex];
                    isVisible = elementDataArray[tempCurrentElementIndex].IsEnable;
                }
                slotData.SetVisible(isVisible);
            }
        }

        private void DeselectAllSlots()
        {
            foreach (var data in slotDataArray)
            {
                data.SetSelected(false);
            }

            // Resetting the index here is what ends a selection after any swap, move or insert.
            selectedSlotIndex = -1;
        }

        /// <summary>
        /// Returns true when every answer position matches. For example, answer [2,-1,0] against
        /// list [2,-1,0,1] is correct, because the fourth slot is not compared.
        /// </summary>
        private bool IsAnswerCorrect()
        {
            for (int i = 0; i < answerIndexArray.Length; i++)
            {
                if (answerIndexArray[i] != currentElementIndexList[i])
                {
                    return false;
                }
            }

            return true;
        }

        private void Clear()
        {
            // Set before the event runs, so taps stay blocked whatever the event does.
            isClear = true;

            switch (eventType)
            {
                case EventTypeEnum.None:
                    break;
                case EventTypeEnum.Script:
                    SingletonMonoBehaviour<EscapeGameStoryManager>.Instance.StartScript(eventContents);
                    break;
                case EventTypeEnum.BgPopup:
                    SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CreateBgPopup(eventContents, false);
                    break;
                case EventTypeEnum.GetItem:
                    SingletonMonoBehaviour<EscapeGameItemManager>.Instance.ShowItemPopup(eventContents, true);
                    break;
                case EventTypeEnum.MoveStage:
                    // Moves to the named stage with a callback that closes all background popups;
                    // the third argument is null.
                    SingletonMonoBehaviour<EscapeGameStageManager>.Instance.MoveToAnotherStage(eventContents, () => { SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.ClearAllBgPopups(); }, null);
                    break;
                case EventTypeEnum.ReplaceBgPopup:
                    SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CreateBgPopup(eventContents, true);
                    break;
            }

            if (!string.IsNullOrEmpty(newFlagName))
            {
                SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.AddFlag(newFlagName);
            }

            if (!string.IsNullOrEmpty(removeFlagName))
            {
                SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.DeleteFlag(removeFlagName);
            }
        }

        private string GetKeyWhenClear()
        {
            // The key combines the game object name with newFlagName, so two gimmicks that share
            // both also share saved state.
            return string.Format("ArrangeGimmickCleared_{0}_{1}", gameObject.name, newFlagName);
        }

        private void SaveCurrentElementIndexList()
        {
            PlayerPrefsUtils.SaveList(GetKeyWhenClear(), currentElementIndexList);
        }

        private List<int> LoadCurrentElementIndexList()
        {
            // Pads the saved list up to the slot count, so no save yields a full default and a
            // shorter save keeps its entries. The default for slot i is element i if that element
            // is enabled, otherwise -1; for example, three slots with element 1 still locked give
            // [0,-1,2].
            var list = PlayerPrefsUtils.LoadList<int>(GetKeyWhenClear());

            for (int i = list.Count; i < slotDataArray.Length; i++)
            {
                // Indexed by slot number, so this needs at least as many elements as slots.
                var elementData = elementDataArray[i];
                if (elementData.IsEnable)
                {
                    list.Add(i);
                }
                else
                {
                    list.Add(-1);
                }
            }

            return list;
        }

        [Serializable]
        public class SlotData
        {
            [SerializeField]
            private Image slotImage;

            [SerializeField]
            private int spriteSetIndex;

            private RectTransform tr;

            private Vector3 originalPos;

            public Image SlotImage { get { return slotImage; } }

            public int SpriteSetIndex { get { return spriteSetIndex; } }

            /// <summary>
            /// Must run before SetSelected, which moves tr relative to the position captured here.
            /// </summary>
            public void Initialize()
            {
                tr = slotImage.GetComponent<RectTransform>();
                originalPos = tr.localPosition;
            }

            /// <summary>
            /// Hides the image by setting alpha to 0, so it keeps its sprite and its place in the
            /// layout.
            /// </summary>
            public void SetVisible(bool isVisible)
            {
                var color = slotImage.color;
                color.a = isVisible ? 1f : 0f;
                slotImage.color = color;
            }

            public void SetSelected(bool isSelected)
            {
                if (isSelected)
                {
                    // A selected slot is raised 50 units above its starting local position.
                    tr.localPosition = originalPos + new Vector3(0, 50, 0);
                }
                else
                {
                    tr.localPosition = originalPos;
                }
            }
        }

        [Serializable]
        public class SlotSpriteData
        {
            [SerializeField]
            private Sprite[] spriteArray;

            public Sprite[] SpriteArray { get { return spriteArray; } }
        }

        [Serializable]
        public class ElementData
        {
            [SerializeField]
            private string triggerSelectedItemName;

            [SerializeField]
            private string newFlagName;

            public string TriggerSelectedItemName { get { return triggerSelectedItemName; } }

            public string NewFlagName { get { return newFlagName; } }

            /// <summary>
            /// True when the element needs no trigger item, or when its flag has already been added
            /// by inserting it.
            /// </summary>
            public bool IsEnable
            {
                get
                {
                    return string.IsNullOrEmpty(triggerSelectedItemName) || SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag(NewFlagName);
                }
            }
        }
    }
}
