/*
 * Makes one tab in the main menu. UIMenuButtonManager calls Select and UnSelect when switching
 * tabs. Select colours the background and opens the panel that matches Type, taken from the
 * manager's fields; UnSelect restores the colour and closes that panel. Practice has no branch, so
 * only its colour changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game
{
    public class UIMenuButton : MonoBehaviour
    {
        public enum EType
        {
            Unit,
            Artifacts,
            Challenge,
            Shop,
            Practice,
            PlayList
        }
        /// <summary>
        /// Decides which of the manager's panels this button opens and closes.
        /// </summary>
        public UIMenuButton.EType Type;
        public Image TutorialIdentifier;
        public RawImage Icon;
        public Image Bkg;
        public Color NormalColor;
        public Color SelectColor;

        public void Activate()
        {

        }
        /// <summary>
        /// The panel is taken from the manager passed in, so a button holds no panel reference of
        /// its own.
        /// </summary>
        public void Select(UIMenuButtonManager mgr)
        {
            Bkg.color = SelectColor;
            if (Type == EType.Unit)
            {
                mgr.UnitPanel.Activate();
            }
            else if(Type == EType.PlayList)
            {
                mgr.PlayListPanel.Activate();
            }
            else if (Type == EType.Artifacts)
            {
                mgr.AritifactsPanel.Activate();
            }
            else if(Type == EType.Challenge)
            {
                mgr.ChallengePanel.Activate();
            }
            else if(Type == EType.Shop)
            {
                mgr.ShopPanel.Activate();
            }
        }
        /// <summary>
        /// This must mirror Select for the same Type, so that the panel opened on selection is the
        /// one closed here.
        /// </summary>
        public void UnSelect(UIMenuButtonManager mgr)
        {
            Bkg.color = NormalColor;
            if(Type == EType.Unit)
            {
                mgr.UnitPanel.OnClose();
            }else if(Type == EType.PlayList)
            {
                mgr.PlayListPanel.OnClose();
            }
            else if(Type == EType.Artifacts)
            {
                mgr.AritifactsPanel.OnClose();
            }
            else if (Type == EType.Challenge)
            {
                mgr.ChallengePanel.OnClose();
            }
            else if (Type == EType.Shop)
            {
                mgr.ShopPanel.OnClose();
            }
        }
    }
}
