/*
 * Manages the character selection list in the home menu. PreInit binds each item slot to the
 * player's unit at the same index and stores the menu. Activate clears the selection and can
 * preselect one item, and OnSelect passes clicks through the menu before highlighting an item.
 * Locked units show the unlock button and become the practice unit, and OnUnlock spends gems to
 * unlock the selected unit after a confirmation.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Analytics;

namespace Game
{
    public class UICharacterList : MonoBehaviour
    {
        public List<UISelectableUnit> Items = new List<UISelectableUnit>();

        public GameObject ButtonNormal;
        public GameObject ButtonLocked;
        public GameObject ButtonTry;

        protected PlayerData _player;
        /// <summary>
        /// _curSelect is the highlighted item and is null after Activate runs without a selection;
        /// OnUnlock assumes it has been set.
        /// </summary>
        protected UISelectableUnit _curSelect;

        protected HomeMenu _menu;

        public void PreInit(PlayerData player,HomeMenu menu)
        {
            _player = player;
            _menu = menu;

            // Item i is bound to player.Units[i], so the player needs at least as many units as
            // there are items.
            for (int i = 0; i < Items.Count; ++i)
            {
                UnitData data = player.Units[i];
                UISelectableUnit item = Items[i];

                item.Init(data, i);
                
            }
        }

        public void Activate(int selected = -1)
        {
            gameObject.SetActive(true);

            ButtonNormal.SetActive(false);
            ButtonLocked.gameObject.SetActive(false);

            _curSelect = null;

            for (int i = 0; i < Items.Count; ++i)
                Items[i].UnSelect();

            // A negative index, which is the default, leaves every item unselected with both
            // buttons hidden.
            if (selected >= 0)
            {
                Items[selected].Select();
                _curSelect= Items[selected];
                if (Items[selected].Data.IsLocked)
                {
                    ButtonLocked.gameObject.SetActive(true);
                    ButtonNormal.SetActive(false);

                    // A locked preselection becomes the practice unit, the same as in OnSelect.
                    GameManager.Instance.PlayerData.SetPracticeUnit(Items[selected].Data);
                }
                else
                {
                    ButtonLocked.gameObject.SetActive(false);
                    ButtonNormal.SetActive(true);
                }
            }
        }

        public void OnUnlock()
        {
            // P2 cannot be bought here; an info message is shown instead.
            if (_curSelect.Data.PrefId == "P2")
            {
                CommonUIManager.Instance.ShowInfo("ui_p2_unlock");
                return;
            }
            int prize = GameDef.GetCharacterPrize(_curSelect.Data.PrefId);

            if (GameManager.Instance.PlayerData.Gems < prize)
            {
                CommonUIManager.Instance.ShowInfo("ui_gems_notenough");
                return;
            }

            string strConfirm = LOCTABLE.GetString("ui_buy_character_confirm");
            // The localized text carries a |price| token that is replaced by the gem cost.
            strConfirm = strConfirm.Replace("|price|", prize.ToString());

            // The purchase happens only in the confirm callback; the cancel callback does nothing.
            CommonUIManager.Instance.AskBuyNoLocKey(strConfirm, () =>
            {
                GameManager.Instance.PlayerData.Gems -= prize;
                GameManager.Instance.PlayerData.Save("Gems");

                HomeMenu.Instance.RefreshGems();

                _curSelect.Data.IsLocked = false;
                // The unlock is saved under the unit's PrefId as the key, just as the gems were
                // saved under "Gems".
                GameManager.Instance.PlayerData.Save(_curSelect.Data.PrefId);

                ButtonLocked.gameObject.SetActive(false);
                ButtonNormal.SetActive(true);
                _curSelect.Select();

                Analytics.CustomEvent("bought_character", new Dictionary<string, object>()
                {
                    { "stage", GameManager.Instance.PlayerData.CurStage },
                    { "character", _curSelect.Data.PrefId }
                });

            }, () =>
            {
                
            }, prize, true);
        }

        public void OnSelect()
        {
            if (_menu == null)
                return;

            // The clicked object is a child button, so its parent holds the UISelectableUnit.
            GameObject obj = EventSystem.current.currentSelectedGameObject.transform.parent.gameObject;
            if (obj == null)
                return;

            UISelectableUnit ui = obj.GetComponent<UISelectableUnit>();

            if (_curSelect != ui)
            {
                // The menu can refuse the unit, in which case the current selection stays
                // unchanged.
                if (_menu.SelectUnit(ui.Data) == false)
                    return;


                if (_curSelect != null)
                    _curSelect.UnSelect();

                ui.Select();
                _curSelect = ui;

            }

            // The lock check runs even when the same item is clicked again.
            if (ui.Data.IsLocked)
            {
                ButtonLocked.gameObject.SetActive(true);
                ButtonNormal.SetActive(false);
                GameManager.Instance.PlayerData.SetPracticeUnit(ui.Data);
                ButtonTry.gameObject.SetActive(true);
            }
            else
            {
                ButtonLocked.gameObject.SetActive(false);
                ButtonNormal.SetActive(true);
            }
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }

    }
}
