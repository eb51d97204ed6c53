/*
 * Lets the player pick a partner unit from a row of UISelectableUnit slots, either to summon it in
 * the menu or to take it into a battle. PreInit fills the slots from the player's units, skipping
 * the unit whose PrefId matches the player's own. Activate then clears the selection, preselects
 * the stored partner when AidUnit is above zero, and shows the panel. OnSelect keeps the single
 * selected slot in _curSelect and switches between the normal and locked buttons. OnCall and OnBuy
 * act on that slot, so Activate or OnSelect must have set it first. While the partner tutorial is
 * unfinished, close and cancel do nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
    public class UIContacts : MonoBehaviour
    {
        /// <summary>
        /// Summon sends the call button to OnSummon and lets cancel dismiss the partner. Select
        /// sends it to OnBattle and lets cancel offer a battle without a partner.
        /// </summary>
        public enum EType
        {
            Summon,
            Select,            
        }

        public EType Type = EType.Select;
        public List<UISelectableUnit> Items = new List<UISelectableUnit>();
        public TextMeshProUGUI SelectText;
        public GameObject ButtonNormal;
        public GameObject ButtonLocked;
        
        public GameObject TapAnim;
        public GameObject TapAnim2;

        public GameObject Close;

        protected PlayerData _player;        
        protected UISelectableUnit _curSelect;
        /// <summary>
        /// Level given to Activate and passed to LoadBattle by OnBattle and by the cancel
        /// confirmation.
        /// </summary>
        protected int _battleLevel;

        /// <summary>
        /// Slot i gets the i-th unit left after the player's own unit is removed, so slot order
        /// follows player.Units. For example, units A, P, B, where P is the player, fill slots 0
        /// and 1 with A and B.
        /// </summary>
        public void PreInit(PlayerData player)
        {
            _player = player;            

            List<UnitData> units = new List<UnitData>();

            // filter out player's prefab
            for(int i=0; i<player.Units.Count; i++)
            {
                UnitData unit = player.Units[i];
                if (unit.PrefId != player.Player.PrefId)
                    units.Add(unit);
            }

            for(int i=0; i<Items.Count; i++)
            {
                UnitData unit = units[i];
                UISelectableUnit item = Items[i];
                item.Init(unit, i);
            }
        }

        /// <summary>
        /// Matches by PrefId rather than by reference. If no slot holds that unit it returns 0, so
        /// the first slot is chosen.
        /// </summary>
        private int GetIndex(UnitData unit)
        {
            for(int i=0; i< Items.Count; i++)
            {
                if (Items[i].Data.PrefId == unit.PrefId)
                    return i;
            }

            return 0;
        }

        public void Activate(EType type, int battleLevel = 0)
        {
            Type = type;
            _battleLevel = battleLevel;

            if (Type == EType.Summon)
                SelectText.text = LOCTABLE.GetString("ui_summon");
            else
                SelectText.text = LOCTABLE.GetString("ui_select");
            gameObject.SetActive(true);

            _curSelect = null;

            // Every slot goes back to its normal look, so no highlight survives from an earlier
            // opening.
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].UnSelect();
            }

            // Both action buttons stay hidden until a slot is selected, either by the stored
            // partner below or by OnSelect.
            ButtonNormal.SetActive(false);
            ButtonLocked.gameObject.SetActive(false);

            // Only an AidUnit above zero counts as a stored partner. A value of -1, as set by
            // cancel, skips preselection, and so does 0.
            if(GameManager.Instance.PlayerData.AidUnit > 0)
            {
                UISelectableUnit item = Items[GetIndex(GameManager.Instance.PlayerData.Aid)];
                item.Select();
                _curSelect = item;
                ButtonNormal.SetActive(true);
            }

            if(GameManager.Instance.PlayerData.TutorialPartnerFinished == false)
            {
                TapAnim.SetActive(true);
            }
            else
            {                
                // first time select partner needs to select, but others are default                
                TapAnim.SetActive(false);
            }

            SoundManager.Play("audio_ui_click|Common");
        }
        
        public void OnSelect()
        {
            // The clicked object is a child of the slot, so the UISelectableUnit is looked up on
            // its parent.
            GameObject button = EventSystem.current.currentSelectedGameObject.transform.parent.gameObject;
                        
            UISelectableUnit select = button.GetComponent<UISelectableUnit>();

            // Clicking the current slot again skips the unselect and select animation but still
            // updates the buttons below.
            if(_curSelect != select)
            {
                if(_curSelect != null)
                {
                    _curSelect.UnSelect();
                }

                select.Select();
                _curSelect = select;
            }

            // change button
            if (select.Data.IsLocked)
            {
                ButtonLocked.gameObject.SetActive(true);
                ButtonNormal.SetActive(false);

                // Every selection of a locked slot stores that unit through SetPracticeUnit,
                // whether or not a trial is started afterwards.
                GameManager.Instance.PlayerData.SetPracticeUnit(select.Data);
            }
            else
            {
                ButtonLocked.gameObject.SetActive(false);
                ButtonNormal.SetActive(true);
            }

            // After the first pick the first tap hint is hidden, and during the tutorial the
            // second hint appears instead.
            TapAnim.SetActive(false);

            if (GameManager.Instance.PlayerData.TutorialPartnerFinished == false)
            {
                TapAnim2.SetActive(true);
            }
        }

        public void OnClose()
        {
            // Closing is blocked until the partner tutorial is finished, so the first partner has
            // to be chosen.
            if (GameManager.Instance.PlayerData.TutorialPartnerFinished == false)
                return;

            gameObject.SetActive(false);
            SoundManager.Play("audio_ui_close|Common");
        }

        public void OnCancel()
        {
            if (GameManager.Instance.PlayerData.TutorialPartnerFinished == false)
                return;

            // In Summon mode cancel sets AidUnit to -1, dismisses the partner in the menu scene
            // and refreshes the partner display. In Select mode the player is asked first, and a
            // yes starts the battle with AidUnit at -1.
            if (Type == EType.Summon)
            {
                GameManager.Instance.PlayerData.AidUnit = -1;
                EnvMenuController.Instance.Player.CancelAid();
                gameObject.SetActive(false);

                MenuUIManager.Instance.Partner.Refresh();
            }
            else
            {
                // show confirm desc
                CommonUIManager.Instance.Ask("ui_ask_partner", () => 
                {
                      // battle without partner
                      GameManager.Instance.PlayerData.AidUnit = -1;
                      GameManager.Instance.LoadBattle(_battleLevel);
                }, () =>
                {
                    //close                    
                    return;
                });
            }
        }

        public void OnCall()
        {
            if (Type == EType.Summon)
            {
                OnSummon();
            }
            else
            {
                OnBattle();
            }
        }

        // buy the partner using gems
        public void OnBuy()
        {
            // The price comes from GameDef for the selected unit's PrefId. If Gems is below it,
            // only an info message is shown and nothing is spent.
            int prize = GameDef.GetCharacterPrize(_curSelect.Data.PrefId);

            if(GameManager.Instance.PlayerData.Gems < prize)
            {                
                CommonUIManager.Instance.ShowInfo("ui_gems_notenough");
            }
            else
            {                
                string askDesc = LOCTABLE.GetString("ui_buy_character_confirm");
                // The localized confirmation text holds a |price| placeholder, which is replaced
                // by the number. A price of 300, for example, puts 300 in that spot.
                askDesc = askDesc.Replace("|price|", prize.ToString());

                CommonUIManager.Instance.AskBuyNoLocKey(askDesc, () =>
                {
                    // confirm
                    GameManager.Instance.PlayerData.Gems -= prize;
                    // Gems are deducted and saved before the unit is unlocked, and the unlock is
                    // saved separately under the unit's PrefId.
                    GameManager.Instance.PlayerData.Save("Gems");

                    MenuUIManager.Instance.RefreshGemGold();                    

                    // enable this unit now
                    _curSelect.Data.IsLocked = false;
                    GameManager.Instance.PlayerData.Save(_curSelect.Data.PrefId);

                    ButtonLocked.gameObject.SetActive(false);
                    ButtonNormal.SetActive(true);

                    // Select runs again so the slot changes from the price look to the selected
                    // look, now that IsLocked is false.
                    _curSelect.Select();

                    UnityEngine.Analytics.Analytics.CustomEvent("bought_character", new Dictionary<string, object>
                    {
                        {"stage", GameManager.Instance.PlayerData.CurStage },
                        {"character", _curSelect.Data.PrefId },
                    });


                }, () =>
                {
                    // cancel                
                    return;
                }, prize);
            }
        }

        /// <summary>
        /// On the first summon this also ends the partner tutorial and saves the flag, which from
        /// then on enables close and cancel.
        /// </summary>
        public void OnSummon()
        {
            // set partner
            if (!GameManager.Instance.PlayerData.TutorialPartnerFinished)
            {
                // the partner tutorial is done
                GameManager.Instance.PlayerData.TutorialPartnerFinished = true;
                GameManager.Instance.PlayerData.Save("TutorialPartnerFinished");
                MenuUIManager.Instance.TutorialBkg.gameObject.SetActive(false);
                TapAnim2.SetActive(false);
                MenuUIManager.Instance.DisableTutorial(1);
            }

            // AidUnit stores the index that GetUnitIndex returns for the unit, not the slot's
            // Index, which counts only the filtered units.
            GameManager.Instance.PlayerData.AidUnit = _player.GetUnitIndex(_curSelect.Data);
            EnvMenuController.Instance.Player.SummonAid();
            gameObject.SetActive(false);

            MenuUIManager.Instance.Partner.Refresh();
        }

        public void OnBattle()
        {
            // Uses the same index rule as OnSummon, together with the battle level stored by
            // Activate.
            GameManager.Instance.PlayerData.AidUnit = _player.GetUnitIndex(_curSelect.Data);
            GameManager.Instance.LoadBattle(_battleLevel);
        }

        public void OnPractice()
        {
            // The practice scene loads only after the rewarded ad reports success through its
            // callback. Cancelling the prompt does nothing.
            CommonUIManager.Instance.Ask("ui_try_confirm", () =>
            {
                // try
                UnityEngine.Analytics.Analytics.CustomEvent("ad_try_character");
                GameTool.ShowRewardAds(() =>
                {
                    // success watch ad
                    MenuUIManager.Instance.TutorialBkg.gameObject.SetActive(true);
                    GameManager.Instance.SkillTutorial = -1;
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Battle, "Scenes/Battle/Practice");
                });

            }, () =>
            {
                // cancel                
                return;
            }, true);
        }
    }
}
