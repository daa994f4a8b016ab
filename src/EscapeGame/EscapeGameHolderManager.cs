/*
 * Exposes two Inspector-assigned RectTransforms used as parents: EscapeGamePopupManager
 * instantiates background popups under PopupHolderTr, and EscapeGameItemManager instantiates item
 * popups under ItemPopupHolderTr.
 */
using EscapeGame.Common;
using DG.Tweening;
using UnityEngine;

namespace EscapeGame
{
    public class EscapeGameHolderManager : SingletonMonoBehaviour<EscapeGameHolderManager>
    {
        [SerializeField]
        private RectTransform popupHolderTr = default(RectTransform);

        [SerializeField]
        private RectTransform itemPopupHolderTr = default(RectTransform);

        public RectTransform PopupHolderTr
        {
            get
            {
                return popupHolderTr;
            }
        }

        public RectTransform ItemPopupHolderTr
        {
            get
            {
                return itemPopupHolderTr;
            }
        }
    }
}
