/*
 * Runs a combination-dial puzzle in which each reel image cycles through its own sprite set on
 * tap. The current sprite indices are saved to PlayerPrefs after every turn and compared with
 * answerIndexString. A reel can be locked behind an item: it stays invisible and will not turn
 * until it is tapped with the trigger item selected. That tap adds the reel's flag, shows the reel
 * and consumes the item. Solving calls Clear, which blocks further taps through isClear and fires
 * the configured event and flag changes; Start recomputes isClear from the saved state, so a
 * solved dial stays locked.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System.Collections.Generic;
using System.Text;
using EscapeGame.Common;
using System;

namespace EscapeGame
{
    /// <summary>
    /// ダイヤルギミックコントローラー
    /// </summary>
    public class EscapeGameDialGimmickController : MonoBehaviour
    {
        [SerializeField]
        private ReelData[] reelDataArray;

        [SerializeField]
        private ReelSpriteSetData[] reelSpriteDataArray;

        [SerializeField]
        private AudioClip reelTapSound;

        /// <summary>
        /// The expected indices written as one string of decimal digits in reel order, for example
        /// "307" for three reels at 3, 0 and 7.
        /// </summary>
        [SerializeField]
        private string answerIndexString;

        [SerializeField]
        private AudioClip correctSound;

        // クリア時のイベント

        [SerializeField]
        private EventTypeEnum eventType;

        [SerializeField]
        private string eventContents;

        /// <summary>
        /// Added as a flag on clear and also part of the save key.
        /// </summary>
        [SerializeField]
        private string newFlagName;

        [SerializeField]
        private string removeFlagName;

        // 以下プライベート

        private List<int> currentIndexList = new List<int>();

        private bool isClear;

        private void Start()
        {
            // The saved indices are used directly, and reels start at index 0 when there is no
            // save.
            currentIndexList = LoadCurrentIndexList();

            isClear = IsAnswerCorrect();

            for (int i = 0; i < reelDataArray.Length; i++)
            {
                var reelData = reelDataArray[i];
                int tempIndex = i;

                // Each reel's sprite set is chosen by its SpriteSetIndex, and the reel's index
                // selects a sprite within that set.
                ReelSpriteSetData spriteSetData = reelSpriteDataArray[reelData.SpriteSetIndex];
                reelData.ReelImage.sprite = spriteSetData.SpriteArray[currentIndexList[i]];

                // Visibility is applied now and again one frame later, after other objects' Start
                // methods for this frame have run and may have changed flags.
                reelData.SetVisibleOrNot();
                Observable.NextFrame().Subscribe(_ =>
                {
                    reelData.SetVisibleOrNot();
                });

                reelData.ReelImage.OnPointerClickAsObservable().Where(x => !isClear).Subscribe(x =>
                {
                    if (reelData.IsEnable)
                    {
                        // Wraps around at the end of the set; for example, with four sprites the
                        // index goes 2, 3, 0.
                        currentIndexList[tempIndex]++;
                        if (currentIndexList[tempIndex] >= spriteSetData.SpriteArray.Length)
                        {
                            currentIndexList[tempIndex] = 0;
                        }

                        reelData.ReelImage.sprite = spriteSetData.SpriteArray[currentIndexList[tempIndex]];

                        // The answer is checked after every turn, and the turn is saved whether or
                        // not it solves the dial.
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
                            if (reelTapSound != null)
                            {
                                SingletonMonoBehaviour<SoundManager>.Instance.PlaySe(reelTapSound);
                            }
                        }

                        SaveCurrentIndexList();
                    }
                    else if (!string.IsNullOrEmpty(reelData.TriggerSelectedItemName) && SingletonMonoBehaviour<EscapeGameItemManager>.Instance.IsSpcifiedItemSelected(reelData.TriggerSelectedItemName))
                    {
                        // Unlocks a locked reel tapped with its trigger item selected: the flag
                        // makes IsEnable true, the reel becomes visible and the item is consumed.
                        // The index does not change and nothing is saved on this tap.
                        SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.AddFlag(reelData.NewFlagName);
                        reelData.SetVisibleOrNot();

                        SingletonMonoBehaviour<EscapeGameItemManager>.Instance.DeleteItem(reelData.TriggerSelectedItemName);
                    }
                });
            }
        }

        private bool IsAnswerCorrect()
        {
            // Concatenates the indices without separators, for example [3,0,7] gives "307", and
            // requires an exact match with answerIndexString.
            StringBuilder stringBuilder = new StringBuilder();
            foreach (var index in currentIndexList)
            {
                stringBuilder.Append(index.ToString());
            }

            return answerIndexString.Equals(stringBuilder.ToString());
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
            // The key is built from the game object name and newFlagName with a dial-specific
            // prefix, so gimmicks that share both also share saved state.
            return string.Format("DialGimmickCleared_{0}_{1}", gameObject.name, newFlagName);
        }

        private void SaveCurrentIndexList()
        {
            PlayerPrefsUtils.SaveList(GetKeyWhenClear(), currentIndexList);
        }

        private List<int> LoadCurrentIndexList()
        {
            // Pads reels beyond the saved count with 0, so on a first run every reel starts at
            // index 0.
            var list = PlayerPrefsUtils.LoadList<int>(GetKeyWhenClear());

            for (int i = list.Count; i < reelDataArray.Length; i++)
            {
                list.Add(0);
            }

            return list;
        }

        [Serializable]
        public class ReelData
        {
            [SerializeField]
            private Image reelImage;

            [SerializeField]
            private int spriteSetIndex;

            [SerializeField]
            private string triggerSelectedItemName;

            [SerializeField]
            private string newFlagName;

            public Image ReelImage { get { return reelImage; } }

            public int SpriteSetIndex { get { return spriteSetIndex; } }

            public string TriggerSelectedItemName { get { return triggerSelectedItemName; } }

            public string NewFlagName { get { return newFlagName; } }

            public bool IsEnable
            {
                get
                {
                    // A reel is unlocked when it has no trigger item or when its flag already
                    // exists.
                    return string.IsNullOrEmpty(triggerSelectedItemName) || SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag(NewFlagName);
                }
            }

            public void SetVisibleOrNot()
            {
                var color = ReelImage.color;
                // Alpha 0 only hides a locked reel without disabling it, so it can still receive
                // the tap made with the trigger item.
                color.a = IsEnable ? 1f : 0f;
                ReelImage.color = color;
            }
        }

        [Serializable]
        public class ReelSpriteSetData
        {
            [SerializeField]
            private Sprite[] spriteArray;

            public Sprite[] SpriteArray { get { return spriteArray; } }
        }
    }
}
