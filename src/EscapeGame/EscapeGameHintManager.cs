/*
 * Shows hint dialogue chosen from the hint data asset by the player's current flags and items,
 * typing each line one character at a time into the message window. StartHint picks one Flag/Item
 * condition pair and collects every line with that pair. PlayCurrentHint types the line at
 * currentIndex, and a tap on the full-screen area advances to the next line once typing ends.
 * Initialize must run first, or taps never advance the lines.
 */
using System.Collections.Generic;
using System.Text;
using EscapeGame.Common;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;
using System.Linq;

namespace EscapeGame
{
    public class EscapeGameHintManager : SingletonMonoBehaviour<EscapeGameHintManager>
    {
        //エクセルデータ
        [SerializeField]
        private EscapeGameHintData hintData = default(EscapeGameHintData);

        //メッセージウィンドウ
        [SerializeField]
        private Image hintBGImage = default(Image);

        //全域タップ用のimage
        [SerializeField]
        private Image tapAreaImage = default(Image);

        //メッセージウィンドウ
        [SerializeField]
        private Image messageBGImage = default(Image);

        //メッセージ
        [SerializeField]
        private Text messageText = default(Text);

        /// <summary>
        /// Position in hintList; moving past its end closes the window.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// True while a line is still typing. Taps are ignored during typing rather than skipping
        /// ahead.
        /// </summary>
        private bool isPlaying = default(bool);
        /// <summary>
        /// Subscription that drives the current line's typing; it is disposed before the next line
        /// starts.
        /// </summary>
        private IDisposable typingDisposable;

        private List<EscapeGameHintData.Param> hintList = new List<EscapeGameHintData.Param>();

        public void Initialize()
        {
            hintBGImage.gameObject.SetActive(false);

            tapAreaImage.OnPointerClickAsObservable()
                .Subscribe(x =>
                {
                    //ボタンが押された時の処理
                    if (!isPlaying)
                    {
                        currentIndex++;
                        PlayCurrentHint();
                    }
                });
        }

        public void StartHint()
        {
            hintBGImage.gameObject.SetActive(true);

            currentIndex = 0;
            //開始できる台詞候補の絞り込み
            //手に入れたアイテムかフラグ依存
            string flagName = string.Empty;
            string itemName = string.Empty;
            // Scans from the last row backwards, so later rows in the asset take priority and the
            // first satisfied row wins.
            for (int i = hintData.param.Count - 1; i >= 0; i--)
            {
                flagName = string.Empty;
                itemName = string.Empty;
                EscapeGameHintData.Param excel = hintData.param[i];
                // A row that needs both a flag and an item matches only if both are held; rows
                // with neither condition are passed over.
                if (!string.IsNullOrEmpty(excel.Flag) && !string.IsNullOrEmpty(excel.Item))
                {
                    if (SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag(excel.Flag) && SingletonMonoBehaviour<EscapeGameItemManager>.Instance.HasItem(excel.Item))
                    {
                        flagName = excel.Flag;
                        itemName = excel.Item;
                        break;
                    }

                    continue;
                }

                if (!string.IsNullOrEmpty(excel.Flag))
                {
                    if (SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag(excel.Flag))
                    {
                        flagName = excel.Flag;
                        break;
                    }

                    continue;
                }

                if (!string.IsNullOrEmpty(excel.Item))
                {
                    if (SingletonMonoBehaviour<EscapeGameItemManager>.Instance.HasItem(excel.Item))
                    {
                        itemName = excel.Item;
                        break;
                    }
                }
            }

            hintList.Clear();
            // If no row matched, both names stay empty and the default lines, those with empty
            // Flag and Item, are chosen. Lines keep their asset order.
            hintList = hintData.param.Where(x => x.Flag.Equals(flagName) && x.Item.Equals(itemName)).ToList();

            PlayCurrentHint();
        }

        private void PlayCurrentHint()
        {
            // Only one line types at a time; the previous typer stops here.
            if (typingDisposable != null)
            {
                typingDisposable.Dispose();
            }

            // A tap after the last line reaches this point and hides the window.
            if (currentIndex >= hintList.Count)
            {
                hintBGImage.gameObject.SetActive(false);
                return;
            }

            EscapeGameHintData.Param dialogues = hintList[currentIndex];
            messageText.text = string.Empty;
            string message = dialogues.Contents;
            StringBuilder showMessage = new StringBuilder();

            //現在描画中の文字インデックス
            int currentCharaIndex = 0;
            //台詞の長さ
            int messageLength = message.Length;

            // An empty line has nothing to type, so the next tap advances.
            isPlaying = messageLength > 0;

            // ThrottleFirst lets at most one character through every 0.02 seconds, so a
            // 10-character line takes at least 0.2 seconds. Once the line is complete, the Where
            // filter blocks further appends until this subscription is disposed.
            typingDisposable = this.UpdateAsObservable()
                .ThrottleFirst(TimeSpan.FromSeconds(0.02f))
                .Where(x => currentCharaIndex < messageLength)
                .Subscribe(x =>
                {
                    showMessage.Append(message[currentCharaIndex]);
                    messageText.text = showMessage.ToString();
                    currentCharaIndex++;
                    if (currentCharaIndex >= messageLength)
                    {
                        isPlaying = false;
                    }
                });
        }
    }
}
