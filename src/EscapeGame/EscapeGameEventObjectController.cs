/*
 * Makes a tappable Image whose look and action follow game state. Entries in eventList are checked
 * in ascending Priority order. The first entry whose flag and selected-item conditions hold
 * becomes the current event. A tap runs that event through the story, popup, item or stage
 * manager, chosen by its type. It then adds or removes flags and deletes an item as configured,
 * and re-picks the sprite, since those changes can make a different entry current.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UniRx;
using UniRx.Triggers;
using System.Linq;

namespace EscapeGame
{
	[RequireComponent (typeof (Image))]
	public class EscapeGameEventObjectController : MonoBehaviour
	{
		[Serializable]
		public class EventData
		{
			[SerializeField]
			private int priority;
			public int Priority
			{
				get { return priority; }
			}

			[SerializeField]
			private Sprite imageSprite;
			public Sprite ImageSprite
			{
				get { return imageSprite; }
			}

			[SerializeField]
			private string triggerFlagName;
			public string TriggerFlagName
			{
				get { return triggerFlagName; }
			}

			[SerializeField]
			private string triggerSelectedItemName;
			public string TriggerSelectedItemName
			{
				get { return triggerSelectedItemName; }
			}

			[SerializeField]
			private Common.EventTypeEnum eventType;
			public Common.EventTypeEnum EventType
			{
				get { return eventType; }
			}

			[SerializeField]
			private string eventContents;
			public string EventContents
			{
				get { return eventContents; }
			}

			[SerializeField]
			private string newFlagName;
			public string NewFlagName
			{
				get { return newFlagName; }
			}

			[SerializeField]
			private string removeFlagName;
			public string RemoveFlagName
			{
				get { return removeFlagName; }
			}

			[SerializeField]
			private string removeItemName;
			public string RemoveItemName
			{
				get { return removeItemName; }
			}
		}

		[SerializeField]
		private List<EventData> eventList = new List<EventData> ();

		private void Start ()
		{
			// The sprite is chosen at start, so the object shows the right state before any tap.
			SetCurrentEventImageSprite ();
			var image = GetComponent<Image> ();
			image.OnPointerClickAsObservable ().Subscribe (x => {
				var currentEvent = GetCurrentEventData ();
				if (currentEvent != null) {
					switch (currentEvent.EventType) {
					case Common.EventTypeEnum.None:
						break;
					case Common.EventTypeEnum.Script:
						SingletonMonoBehaviour<EscapeGameStoryManager>.Instance.StartScript (currentEvent.EventContents);
						break;
					case Common.EventTypeEnum.BgPopup:
						SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CreateBgPopup (currentEvent.EventContents);
						break;
					case Common.EventTypeEnum.GetItem:
						SingletonMonoBehaviour<EscapeGameItemManager>.Instance.ShowItemPopup (currentEvent.EventContents);
						break;
					case Common.EventTypeEnum.MoveStage:
						SingletonMonoBehaviour<EscapeGameStageManager>.Instance.MoveToAnotherStage (currentEvent.EventContents, () => {
							// Background popups are cleared only in the callback passed to
							// MoveToAnotherStage.
							SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.ClearAllBgPopups ();
						});
						break;
					case Common.EventTypeEnum.ReplaceBgPopup:
						SingletonMonoBehaviour<EscapeGamePopupManager>.Instance.CreateBgPopup (currentEvent.EventContents, true);
						break;
					}
					// These state changes run right after the dispatch call, without waiting for
					// any script, popup or move it started.
					if (!string.IsNullOrEmpty (currentEvent.NewFlagName)) {
						SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.AddFlag (currentEvent.NewFlagName);
					}
					if (!string.IsNullOrEmpty (currentEvent.RemoveFlagName)) {
						SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.DeleteFlag (currentEvent.RemoveFlagName);
					}
					if (!string.IsNullOrEmpty (currentEvent.RemoveItemName)) {
						SingletonMonoBehaviour<EscapeGameItemManager>.Instance.DeleteItem (currentEvent.RemoveItemName);
					}
					// Re-evaluated because the flag and item changes above can change which entry
					// is current.
					SetCurrentEventImageSprite ();
				}
			});
		}

		private EventData GetCurrentEventData ()
		{
			// OrderBy is stable, so equal priorities keep list order. Example: priority 0
			// triggered by flag "A" and priority 1 with no triggers. If A is set, the first entry
			// is returned; otherwise the second.
			foreach (var e in eventList.OrderBy (e => e.Priority)) {
				bool isTriggered = true;
				if (!string.IsNullOrEmpty (e.TriggerFlagName)) {
					isTriggered = SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag (e.TriggerFlagName);
				}
				// When both conditions are set, both must hold.
				if (!string.IsNullOrEmpty (e.TriggerSelectedItemName)) {
					isTriggered = isTriggered && SingletonMonoBehaviour<EscapeGameItemManager>.Instance.IsSpcifiedItemSelected (e.TriggerSelectedItemName);
				}

				if (isTriggered) {
					return e;
				}
			}
			// No entry matched; callers then show nothing and ignore taps.
			return null;
		}

		public void SetCurrentEventImageSprite ()
		{
			var image = GetComponent<Image> ();
			var color = image.color;
			var currentEvent = GetCurrentEventData ();
			if (currentEvent != null) {
				image.sprite = currentEvent.ImageSprite;
				// An entry without a sprite still counts as current but is drawn fully
				// transparent.
				color.a = (currentEvent.ImageSprite != null) ? 1 : 0;
			} else {
				image.sprite = null;
				color.a = 0;
			}
			image.color = color;
		}
	}
}
