/*
 * Tracks which background screen the player sees, using a list of named background groups, each an
 * array of screens, plus a saved position made of a group index and a facing index. Left and right
 * moves step through the current group's screens with wrap-around. MoveToAnotherStage parses a
 * target name, fades out, jumps to that group, then fades in. Every change goes through ChangeBG,
 * which shows only the current screen, refreshes the event objects under it and saves the position
 * to PlayerPrefs. Initialize loads the saved position before the first display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Unity.Linq;
using UnityEngine;
using UniRx;
using UniRx.Triggers;
using UnityEngine.UI;

namespace EscapeGame
{
	/// <summary>
	/// エスケープゲームのステージ管理
	/// </summary>
	public class EscapeGameStageManager : SingletonMonoBehaviour<EscapeGameStageManager>
	{
		/// <summary>
		/// 背景グループデータ
		/// </summary>
		[Serializable]
		private class BgGroup
		{
			[SerializeField]
			private string bgGroupName;

			[SerializeField]
			private RectTransform[] bgTrArray;
			//============================================================
			// プロパティ
			//============================================================
			public string BgGroupName
			{
				get { return bgGroupName; }
			}

			public RectTransform[] BgTrArray
			{
				get { return bgTrArray; }
			}
		}

		/// <summary>
		/// プレイヤーの位置データ
		/// </summary>
		[Serializable]
		private class PlayerPosition
		{
			[SerializeField]
			private int facingDirection;

			[SerializeField]
			private int currentBgGroupIndex;
			//============================================================
			// プロパティ
			//============================================================
			public int FacingDirection
			{
				get { return facingDirection; }
				set { facingDirection = value; }
			}

			public int CurrentBgGroupIndex
			{
				get { return currentBgGroupIndex; }
				set { currentBgGroupIndex = value; }
			}
		}
		//============================================================
		// フィールド
		//============================================================
		[SerializeField]
		private List<BgGroup> bgGroupList;

		/// <summary>
		/// Starts at group 0, facing 0, until LoadData replaces it.
		/// </summary>
		private PlayerPosition playerPosition = new PlayerPosition();
		//============================================================
		// メソッド
		//============================================================
		/// <summary>
		/// ステージ初期化
		/// </summary>
		public void Initialize()
		{
			LoadData();
			ChangeBG();
		}

		/// <summary>
		/// ステージを左に移動
		/// </summary>
		public void MoveToLeft()
		{
			// The wrap uses the current group's array length, which keeps the facing index within
			// 0 to Length-1.
			var bgGroup = bgGroupList[playerPosition.CurrentBgGroupIndex];
			playerPosition.FacingDirection--;

			if (playerPosition.FacingDirection < 0)
			{
				// Example: with four screens, facing 0 moving left becomes 3.
				playerPosition.FacingDirection = bgGroup.BgTrArray.Length - 1;
			}

			ChangeBG();
		}

		/// <summary>
		/// ステージを右に移動
		/// </summary>
		public void MoveToRight()
		{
			var bgGroup = bgGroupList[playerPosition.CurrentBgGroupIndex];
			playerPosition.FacingDirection++;

			if (playerPosition.FacingDirection >= bgGroup.BgTrArray.Length)
			{
				// Example: with four screens, facing 3 moving right becomes 0.
				playerPosition.FacingDirection = 0;
			}

			ChangeBG();
		}

		/// <summary>
		/// 別のステージに移動
		/// </summary>
		/// <param name="stageGroupName"></param>
		public void MoveToAnotherStage(
			string stageGroupName,
			Action onFadeOutFinished = null,
			Action onFadeInFinished = null
		)
		{
			// 名前対応表
			// [stage]##[dir]
			// stage : ○
			// ## : □
			// dir : $0~
			var regex = new Regex(@"(?<stage>[a-zA-Z0-9_]+)(?<sign>[#]*)(?<direction>[0-9]*)");
			// The match takes letters, digits and underscores as the stage, then any run of '#',
			// then digits as the direction. For example, "Room_A##2" gives stage "Room_A" and
			// direction 2. Digits right after the name with no '#' stay part of the stage, so
			// "Room2" gives stage "Room2" and direction 0.
			var match = regex.Match(stageGroupName);
			var stageName = match.Groups["stage"].Value;
			var directionText = match.Groups["direction"].Value;
			int directionIndex = 0;

			if (!string.IsNullOrEmpty(directionText))
			{
				directionIndex = int.Parse(directionText);
			}

			// The name must match exactly, including case, and the first group with that name is
			// used.
			var targetStage = bgGroupList.FirstOrDefault(x => x.BgGroupName.Equals(stageName));

			if (targetStage != null)
			{
				// The position change and onFadeOutFinished both run inside FadeOut's callback,
				// before FadeIn starts. onFadeInFinished runs from FadeIn's callback.
				SingletonMonoBehaviour<EscapeGameEffectManager>.Instance.FadeOut(() =>
				{
					playerPosition.CurrentBgGroupIndex = bgGroupList.IndexOf(targetStage);
					// The direction must be a valid index into the target group's screens, because
					// ChangeBG indexes the array with it directly.
					playerPosition.FacingDirection = directionIndex;
					ChangeBG();

					if (onFadeOutFinished != null)
					{
						onFadeOutFinished();
					}

					SingletonMonoBehaviour<EscapeGameEffectManager>.Instance.FadeIn(() =>
					{
						if (onFadeInFinished != null)
						{
							onFadeInFinished();
						}
					});
				});
			}
			else
			{
				// An unknown name only logs an error. The position and screen stay as they were,
				// and neither callback runs.
				Debug.LogError(string.Format("■'{0}'というステージ名は存在しません", stageGroupName));
			}
		}

		/// <summary>
		/// 背景の変更
		/// </summary>
		private void ChangeBG()
		{
			// 全て非表示
			foreach (var bgGroup in bgGroupList)
			{
				// Hiding every screen in every group first leaves exactly one screen active
				// afterwards.
				foreach (var bgTr in bgGroup.BgTrArray)
				{
					bgTr.gameObject.SetActive(false);
				}
			}

			// 現在いる背景を取得
			var currentBgGroup = bgGroupList[playerPosition.CurrentBgGroupIndex];
			var currentBg = currentBgGroup.BgTrArray[playerPosition.FacingDirection];
			currentBg.gameObject.SetActive(true);
			// Descendants excludes the screen itself, so only child objects are searched. Children
			// without the controller yield null and are skipped below.
			var eventObjectControllers = currentBg.gameObject
				.Descendants()
				.Select(x => x.GetComponent<EscapeGameEventObjectController>());

			// 次の表示画像のデータをセットする
			foreach (var eventObjectController in eventObjectControllers)
			{
				if (eventObjectController != null)
				{
					eventObjectController.SetCurrentEventImageSprite();
				}
			}

			// Saving here persists every move and stage change right away.
			SaveData();
		}

		/// <summary>
		/// データを保存する
		/// </summary>
		public void SaveData()
		{
			PlayerPrefsUtils.SaveClass(EscapeGame.Common.Define.PLAYERPREFS_KEY_POSITION, playerPosition);
		}

		/// <summary>
		/// データをロードする
		/// </summary>
		public void LoadData()
		{
			// When LoadClass gives null, a fresh default position at group 0, facing 0 is used.
			playerPosition = PlayerPrefsUtils.LoadClass<PlayerPosition>(EscapeGame.Common.Define.PLAYERPREFS_KEY_POSITION);

			if (playerPosition == null)
			{
				playerPosition = new PlayerPosition();
			}
		}
	}
}
