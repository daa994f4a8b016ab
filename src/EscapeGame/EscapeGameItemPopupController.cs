/*
 * Shows an item in an animated popup. For a new item it adds the item to the inventory and hides
 * the close button. A tap on the image then shrinks the popup and jumps it onto the next slot,
 * refreshes the slots and destroys the popup. For an owned item a tap can swap it for another item
 * once an optional flag is set, or merge it with the selected item when that is its partner. Close
 * plays Hide and destroys the popup after that state finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using System;
using DG.Tweening;

namespace EscapeGame
{
	public class EscapeGameItemPopupController : MonoBehaviour
	{
		[SerializeField]
		private Button closeButton;
		[SerializeField]
		private Image itemImage;

		private Animator animator;
		private RectTransform tr;

		private void Start ()
		{
			closeButton.OnClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				Close ();
			});
		}

		public void Show (EscapeGameItemManager.ItemData itemData, bool isNew)
		{
			itemImage.sprite = itemData.ItemSprite;
			// Close depends on the animator assigned here, so Show must be called before Close.
			animator = GetComponent<Animator> ();
			tr = GetComponent<RectTransform> ();
			closeButton.gameObject.SetActive (!isNew);
			if (isNew) {
				SingletonMonoBehaviour<EscapeGameItemManager>.Instance.AddItem (itemData.ItemName);
			}
			itemImage.OnPointerClickAsObservable ().ThrottleFirstFrame (60).Subscribe (x => {
				if (isNew) {
					var nextSlotTr = SingletonMonoBehaviour<EscapeGameItemManager>.Instance.GetNextSlotTr ();
					// With no free slot the tap does nothing and the popup stays open.
					if (nextSlotTr != null) {
						
						float currentWidth = tr.sizeDelta.x;
						float targetWidth = nextSlotTr.sizeDelta.x;
						// Example: a popup 400 wide and a slot 100 wide give a scale of 0.25.
						float rate = targetWidth / currentWidth;
						tr.DOScale (rate, 0.9f);
						tr.DOJump (nextSlotTr.position, 1, 1, 1f).OnComplete (() => {
							SingletonMonoBehaviour<EscapeGameItemManager>.Instance.RefreshSlot ();
							Destroy (gameObject);
						});
					}
				} else {
					if (itemData.IsTapGetItem) {
						if (string.IsNullOrEmpty (itemData.TapGetItemTriggerFlag) || SingletonMonoBehaviour<EscapeGameFlagManager>.Instance.HasFlag (itemData.TapGetItemTriggerFlag)) {
							SingletonMonoBehaviour<EscapeGameItemManager>.Instance.DeleteItem (itemData.ItemName);
							SingletonMonoBehaviour<EscapeGameItemManager>.Instance.ShowItemPopup (itemData.TapGetItemName);
							Close ();
						}
					}

					if (itemData.IsCombinableItem) {
						var currentSelectedItem = SingletonMonoBehaviour<EscapeGameItemManager>.Instance.GetSelectedItemData ();
						if (currentSelectedItem != null && currentSelectedItem.ItemName.Equals (itemData.CombinableItemName)) {
							SingletonMonoBehaviour<EscapeGameItemManager>.Instance.DeleteItem (itemData.ItemName);
							SingletonMonoBehaviour<EscapeGameItemManager>.Instance.DeleteItem (currentSelectedItem.ItemName);
							SingletonMonoBehaviour<EscapeGameItemManager>.Instance.ShowItemPopup (itemData.CombinedItemName);
							Close ();
						}
					}
				}
			});
			animator.Play ("Show");
		}

		public void Close ()
		{
			animator.Play ("Hide");
			var trigger = animator.GetBehaviour<ObservableStateMachineTrigger> ();
			// A normalizedTime above 1 means Hide has played through once; Take(1) limits this to
			// a single destroy.
			trigger.OnStateUpdateAsObservable ().Where (info => info.StateInfo.normalizedTime > 1f)
				.Where (info => info.StateInfo.IsName ("Hide")).Take (1).Subscribe (_ => {
				Destroy (gameObject);
			});
		}
	}
}
