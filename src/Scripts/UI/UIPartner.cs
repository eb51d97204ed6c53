/*
 * Shows the partner portrait button. Activate does nothing unless the current level needs aid. The
 * first time the partner tutorial runs, it starts tutorial step 1, shows the tutorial markers,
 * unlocks the unit at index 1 and saves. It then slides the button in and loads a portrait from
 * Resources under "Portraits/". OnClick opens the contacts panel in Summon mode and hides the
 * tutorial markers.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Game
{
    public class UIPartner : MonoBehaviour
    {
        public UIContacts ContactsPanel;
        public UIShineBright Icon;
        public RawImage Image;
        public RectTransform Rect;
        public GameObject Identifier;
        public GameObject TapAnim;

        public void Activate()
        {
            // Returns before SetActive, so the object keeps whatever active state it already had.
            if (GameManager.Instance.PlayerData.CurLevelData.NeedAid == false)
            {
                return;
            }

            if (GameManager.Instance.PlayerData.TutorialPartnerFinished == false)
            {
                MenuUIManager.Instance.SetTutorial(1);
                MenuUIManager.Instance.TutorialBkg.gameObject.SetActive(true);
                CommonUIManager.Instance.ShowInfo("tutorial_partner", 70);

                Identifier.gameObject.SetActive(true);
                TapAnim.gameObject.SetActive(true);

                // Needs at least two entries in Units. The unlock is saved under the "P2" key.
                GameManager.Instance.PlayerData.Units[1].IsLocked = false;
                GameManager.Instance.PlayerData.Save("P2");
            }

            gameObject.SetActive(true);
            Icon.DoShine();

            Rect.anchoredPosition = new Vector3(35,0);
            Rect.DOAnchorPos(new Vector3(-27, 0), 0.5f).SetEase(Ease.OutBounce);
            // When AidUnit is negative, meaning no aid unit is chosen, the "PU" portrait is used;
            // otherwise the aid's prefab id names the texture.
            var pref_id = GameManager.Instance.PlayerData.AidUnit < 0 ? "PU": GameManager.Instance.PlayerData.Aid.PrefId;
            Image.texture = Resources.Load("Portraits/" + pref_id ) as Texture;
        }

        /// <summary>
        /// Re-reads the aid selection the same way Activate does and shines, without the slide or
        /// any tutorial steps.
        /// </summary>
        public void Refresh()
        {
            var pref_id = GameManager.Instance.PlayerData.AidUnit < 0 ? "PU" : GameManager.Instance.PlayerData.Aid.PrefId;
            Image.texture = Resources.Load("Portraits/" + pref_id) as Texture;
            Icon.DoShine();
        }

        public void OnClick()
        {
            ContactsPanel.Activate(UIContacts.EType.Summon, 0);
            Icon.DoBright();
            // While the partner tutorial is unfinished, the click hides the identifier and tap
            // animation shown by Activate.
            if(GameManager.Instance.PlayerData.TutorialPartnerFinished == false)
            {
                Identifier.gameObject.SetActive(false);
                TapAnim.gameObject.SetActive(false);
            }
        }
    }
}
