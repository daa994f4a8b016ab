/*
 * Plays a story script by running, in order, the rows of a shared asset whose GroupName matches.
 * Instant commands (ClearTalk, ChangeBg, PlayBgm, PlaySe and the black filter) advance and recurse
 * immediately. Talk types its text over time and waits for a tap, the fades advance on their own
 * when they finish, and ChangeScene stops the chain. The flags isPlaying and isSkipped are shared
 * between the tap handler and the running command, and they decide whether a tap skips or
 * advances. Initialize hooks up the tap area, and each call adds another subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Unity.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UniRx;
using UniRx.Triggers;

namespace EscapeGame
{
	public class EscapeGameStoryManager : SingletonMonoBehaviour<EscapeGameStoryManager>
	{
		[SerializeField]
		private EscapeGameStoryScript scriptData = null;

		[SerializeField]
		private Image storyBGImage = null;

		[SerializeField]
		private Image tapAreaImage = null;

		[SerializeField]
		private Image bgImage = null;

		[SerializeField]
		private Image messageBGImage = null;

		[SerializeField]
		private Text messageText = null;

		[SerializeField]
		private Image fadeImage = null;

		[SerializeField]
		private Image blackFilterImage = null;

		[SerializeField]
		private AudioClip characterSound = null;

		[SerializeField]
		private AudioClip textSkipSound = null;

		/// <summary>
		/// Holds only the rows of the group being played, in asset order.
		/// </summary>
		private List<EscapeGameStoryScript.Param> scriptList = new List<EscapeGameStoryScript.Param>();

		/// <summary>
		/// Index into scriptList; reaching Count ends the story and hides the story layer.
		/// </summary>
		private int currentIndex = 0;

		private bool isPlaying = false;

		private bool isSkipped = false;

		/// <summary>
		/// Subscription of the current Talk typer, disposed before the next row runs.
		/// </summary>
		private IDisposable typingDisposable;
		//---------------------------------------------------
		// メソッド
		//---------------------------------------------------
		/// <summary>
		/// ストーリー再生の初期化
		/// </summary>
		public void Initialize()
		{
			storyBGImage.gameObject.SetActive(false);
			// 背景タップで次のスクリプトを行う
			tapAreaImage.OnPointerClickAsObservable()
				.Subscribe(x =>
				{
					// A tap while typing or fading only flags a skip, which the next Talk line clears
					// when it starts; otherwise it advances to the next row.
					if (isPlaying)
					{
						isSkipped = true;
					}
					else
					{
						currentIndex++;
						PlayCurrentScript();
					}
				});
		}

		/// <summary>
		/// スクリプトの開始
		/// </summary>
		public void StartScript(string group)
		{
			storyBGImage.gameObject.SetActive(true);
			// Only the alpha changes, so the filter keeps its color and starts hidden.
			blackFilterImage.color = new Color(blackFilterImage.color.r, blackFilterImage.color.g, blackFilterImage.color.b, 0f);
			currentIndex = 0;
			messageBGImage.gameObject.SetActive(false);
			storyBGImage.enabled = false;
			scriptList.Clear();
			// An unknown group gives an empty list, which closes the story layer on the call
			// below.
			scriptList = scriptData.param.Where(x => x.GroupName.Equals(group)).ToList();

			PlayCurrentScript();
		}

		/// <summary>
		/// 指定されたストーリスクリプトを再生
		/// </summary>
		private void PlayCurrentScript()
		{
			// Only one line types at a time; the previous typer stops here.
			if (typingDisposable != null)
			{
				typingDisposable.Dispose();
			}

			if (currentIndex >= scriptList.Count)
			{
				storyBGImage.gameObject.SetActive(false);
				return;
			}

			var script = scriptList[currentIndex];
			// A command that matches none of the branches below does nothing and leaves isPlaying
			// unchanged, so a later tap advances past it.
			var command = script.Command;

			// 「Talk」を含んでいるとき会話文を表示する
			if (command.Equals("Talk"))
			{
				messageBGImage.gameObject.SetActive(true);
				messageText.text = string.Empty;
				string message = script.Contents;
				var showMessage = new StringBuilder();
				int currentCharaIndex = 0;
				int messageLength = message.Length;
				isSkipped = false;
				// An empty line has nothing to type, so the next tap advances.
				isPlaying = messageLength > 0;

				// ThrottleFirst passes at most one Update tick per 0.02 s. At 60 frames per
				// second, a character therefore appears every second frame. Once the whole line is
				// shown, the Where filter stops the ticks, but the subscription stays alive until
				// the next row disposes it.
				typingDisposable = this.UpdateAsObservable()
					.ThrottleFirst(TimeSpan.FromSeconds(0.02f))
					.Where(x => currentCharaIndex < messageLength)
					.Subscribe(x =>
					{
						// A skip shows the whole line at once and moves the index to the end, so
						// later ticks are filtered out.
						if (isSkipped)
						{
							messageText.text = message;
							isSkipped = false;
							isPlaying = false;
							currentCharaIndex = messageLength;

							if (textSkipSound != null)
							{
								SoundManager.Instance.PlaySe(textSkipSound);
							}
						}
						else
						{
							showMessage.Append(message[currentCharaIndex]);

							// 1文字ずつメッセージを表示
							messageText.text = showMessage.ToString();
							currentCharaIndex++;

							// Clearing isPlaying on the last character makes the next tap advance
							// instead of skip.
							if (currentCharaIndex >= messageLength)
							{
								isPlaying = false;
							}

							if (characterSound != null)
							{
								SoundManager.Instance.PlaySe(characterSound);
							}
						}
					});
			}
			// 会話を消す
			else if (command.Equals("ClearTalk"))
			{
				messageBGImage.gameObject.SetActive(false);
				currentIndex++;
				PlayCurrentScript();
			}
			// フェードアウト
			else if (command.Equals("FadeOut"))
			{
				isPlaying = true;
				// Duration is in seconds, since it is compared against summed Time.deltaTime. A
				// zero duration gives an infinite ratio, so the fade completes on its first frame;
				// completion sets the end alpha.
				double duration = script.Duration;
				// time is a float and duration a double, so the division yields a double ratio.
				float time = 0f;

				// Example: a 2-second fade at 0.5 s elapsed sets alpha to 0.25. The first frame
				// whose ratio passes 1.0 ends the stream without applying that value, and
				// completion then writes the exact end alpha and advances.
				this.UpdateAsObservable()
					.Do(_ => time += Time.deltaTime)
					.Select(_ => time / duration)
					.TakeWhile(alpha => alpha <= 1.0)
					.Subscribe(alpha =>
					{
					   Color c = fadeImage.color;
						c.a = (float)alpha;
						fadeImage.color = c;
					},
					() =>
					{
						fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, 1f);
						isPlaying = false;
						currentIndex++;
						PlayCurrentScript();
					});
			}
			// フェードイン
			else if (command.Equals("FadeIn"))
			{
				isPlaying = true;
				double duration = script.Duration;
				float time = 0f;

				this.UpdateAsObservable()
					.Do(_ => time += Time.deltaTime)
					.Select(_ => time / duration)
					.TakeWhile(alpha => alpha <= 1.0)
					.Subscribe(alpha =>
					{
					   Color c = fadeImage.color;
						// Mirrors the fade out, taking alpha from 1 down to 0.
						c.a = 1f - (float)alpha;
						fadeImage.color = c;
					},
					() =>
					{
						fadeImage.color = new Color(fadeImage.color.r, fadeImage.color.g, fadeImage.color.b, 0f);
						isPlaying = false;
						currentIndex++;
						PlayCurrentScript();
					});
			}
			// 背景変更
			else if (command.Equals("ChangeBg"))
			{
				storyBGImage.enabled = true;
				// The sprite is loaded from a Resources path under BG, so Contents "room" loads
				// "BG/room". If no sprite is found, bgImage.sprite becomes null.
				string path = string.Format("BG/{0}", script.Contents);
				var bgSprite = Resources.Load<Sprite>(path);
				bgImage.sprite = bgSprite;
				currentIndex++;
				PlayCurrentScript();
			}
			else if (command.Equals("PlayBgm"))
			{
				SoundManager.Instance.PlayBgm(script.Contents, 1.0f, 1.0f);
				currentIndex++;
				PlayCurrentScript();
			}
			else if (command.Equals("PlaySe"))
			{
				SoundManager.Instance.PlaySe(script.Contents);
				currentIndex++;
				PlayCurrentScript();
			}
			// シーン遷移
			else if (command.Equals("ChangeScene"))
			{
				// ChangeScene neither advances the index nor recurses, so no later rows of the
				// group run from here.
				SceneManager.LoadScene(script.Contents);
			}
			else if (command.Equals("ShowBlackFilter"))
			{
				blackFilterImage.color = new Color(blackFilterImage.color.r, blackFilterImage.color.g, blackFilterImage.color.b, 1f);
				currentIndex++;
				PlayCurrentScript();
			}
			else if (command.Equals("HideBlackFilter"))
			{
				blackFilterImage.color = new Color(blackFilterImage.color.r, blackFilterImage.color.g, blackFilterImage.color.b, 0f);
				currentIndex++;
				PlayCurrentScript();
			}
		}
	}
}
