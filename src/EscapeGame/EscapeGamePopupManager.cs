/*
 * Opens background popups from prefabs at Resources path "BGPopup/name" under the popup holder. It
 * keeps them in a list whose last entry is the topmost popup. Popups can be closed one at a time,
 * from the top, or all at once.
 */
using System.Collections.Generic;
using System.Linq;
using EscapeGame.Common;
using UnityEngine;

namespace EscapeGame
{
    public class EscapeGamePopupManager : SingletonMonoBehaviour<EscapeGamePopupManager>
    {
        //生成されているPopupのリスト
        private List<EscapeGamePopupController> bgPopupList = new List<EscapeGamePopupController>();

        public void CreateBgPopup(string name, bool isCloseLastPopup = false)
        {
            EscapeGamePopupController popupPrefab = Resources.Load<EscapeGamePopupController>(string.Format("BGPopup/{0}", name));

            // An unknown name does nothing.
            if (popupPrefab == null)
            {
                return;
            }

            //Prefabからポップアップを生成し、スタックに登録する
            EscapeGamePopupController controller = Instantiate(popupPrefab, EscapeGameHolderManager.Instance.PopupHolderTr, false);
            controller.PopupName = name;

            if (isCloseLastPopup)
            {
                // With isCloseLastPopup, the new popup joins the list only when its OnShown runs,
                // after the current top popup has closed. Until then, CloseLatestPopup still
                // targets the previous popup.
                controller.OnShown = () =>
                {
                    //最前面のポップアップ閉じる
                    CloseLatestPopup();

                    bgPopupList.Add(controller);
                };
            }
            else
            {
                bgPopupList.Add(controller);
            }

            ShowAllBgPopups();
        }

        public void CloseBgPopup(EscapeGamePopupController controller)
        {
            controller.Close();
            bgPopupList.Remove(controller);

            ShowAllBgPopups();
        }

        /// <summary>
        /// Unlike the other close methods, this one does not call ShowAllBgPopups.
        /// </summary>
        public void CloseLatestPopup()
        {
            EscapeGamePopupController controller = bgPopupList.LastOrDefault();
            if (controller != null)
            {
                controller.Close();
                bgPopupList.Remove(controller);
            }
        }

        public void ClearAllBgPopups()
        {
            foreach (EscapeGamePopupController controller in bgPopupList)
            {
                controller.Close();
            }

            bgPopupList.Clear();

            ShowAllBgPopups();
        }

        public void ShowAllBgPopups()
        {
        }
    }
}
