/*
 * Shows a unit's stats and portrait and handles its level-up button, which spends player Exp.
 * PreInit must run first: it stores the unit, sets the button state and fills the labels through
 * Refresh. OnUpgrade closes tutorial step 2, spends Exp, rebuilds challenge data, and saves. It
 * then refreshes the labels, the button and the reborn row, since reborn eligibility depends on
 * unit level. Skill rows also call Refresh after a skill upgrade.
 */
using UnityEngine;
using System.Text;
using TMPro;
using UnityEngine.UI;
using DG.Tweening;

namespace Game
{
    public class UIStatusPanel : MonoBehaviour
    {

        public RawImage Portrait;
        public TextMeshProUGUI HP;
        public TextMeshProUGUI Attack;
        public TextMeshProUGUI Agi;
        public TextMeshProUGUI Level;
        public TextMeshProUGUI Reborn;

        public TextMeshProUGUI Dps;

        public UICommonButton Btn;
        public UIStars Stars;

        public UISkillRow RebornRow;

        public TextMeshProUGUI LevelGoldCost;

        protected UnitData _unit;

        /// <summary>
        /// Uses the same order as PreInit: max level first, then whether Exp covers the next
        /// level's cost.
        /// </summary>
        public void RefreshCost()
        {
            int cost = GameDef.GetLevelExp(_unit.Level + 1);
            int exp = GameManager.Instance.PlayerData.Exp;
            if (_unit.Level == UnitData.MAX_LEVEL)
            {
                Btn.SetLocked(LOCTABLE.GetString("ui_max_level"));
               
            }
            else if (cost > exp)
            {
                Btn.SetLocked(LOCTABLE.GetString("ui_upgrade"));
            }
            else
            {
                Btn.SetNoraml(LOCTABLE.GetString("ui_upgrade"));
            }
            
        }

        /// <summary>
        /// Returns false before PreInit has set a unit. It tests only Exp against the next level's
        /// cost, not the max level.
        /// </summary>
        public bool CanUpgrade () {
            if (_unit == null)
                return false;
            int cost = GameDef.GetLevelExp(_unit.Level + 1);
            int exp = GameManager.Instance.PlayerData.Exp;

            return exp >= cost;
        }

        public void OnUpgrade()
        {
            // Tutorial step 2 is closed and saved on any press, even when the upgrade below is
            // then refused for lack of Exp.
            if( MenuUIManager.Instance._tutorial == 2 )
            {
                MenuUIManager.Instance._tutorial = -1;
                MenuUIManager.Instance.DisableTutorial(2);
                MenuUIManager.Instance.UnitPanel.UpgradeIdentifier.gameObject.SetActive( false );
                GameManager.Instance.PlayerData.TutorialUpgradeFinished = true;
                GameManager.Instance.PlayerData.Save("TutorialUpgradeFinished");
            }
            int cost = GameDef.GetLevelExp(_unit.Level + 1);
            int exp = GameManager.Instance.PlayerData.Exp;
            // For example, with Exp 100 and a cost of 120, nothing is spent or saved.
            if (cost > exp)
            {
                return;
            }
            _unit.Upgrade();
            GameManager.Instance.ChallengeData.BuildData();
            GameManager.Instance.PlayerData.Exp-= cost;
            GameManager.Instance.PlayerData.Save(_unit.PrefId);

            MenuUIManager.Instance.RefreshGemGold();

            Refresh();
            RefreshCost();
            // The reborn row is refreshed because its button unlocks once the unit reaches
            // REBORN_LEVEL.
            RebornRow.RefreshRebornButton();
            SoundManager.Play("audio_ui_buy|Common");
        }

        public void Refresh()
        {
            // ResetStatus runs before the stats are read, so the labels come from the unit after
            // that call.
            _unit.ResetStatus();
            HP.text = _unit.MaxHP.ToString();
            Attack.text = _unit.Atk.ToString();
            Agi.text = _unit.AgiSpeed.ToString("0.00");
            Level.text = _unit.Level.ToString();
            Stars.Refresh(_unit);
            Reborn.text = _unit.Reborn + "/3";

            Dps.text = _unit.GetDPS().ToString("0");

            // Shows the cost of the next level, read from GetLevelExp with the current level plus
            // one.
            LevelGoldCost.text = GameDef.GetLevelExp(_unit.Level + 1).ToString();
        }

        public void PreInit(UnitData unit)
        {
            _unit = unit;
            int cost = GameDef.GetLevelExp(_unit.Level + 1);
            int exp = GameManager.Instance.PlayerData.Exp;
            if (_unit.Level == UnitData.MAX_LEVEL)
            {
                Btn.SetLocked(LOCTABLE.GetString("ui_max_level"));

            }
            else if (cost > exp)
            {
                Btn.SetLocked(LOCTABLE.GetString("ui_upgrade"));
            }
            else
            {
                Btn.SetNoraml(LOCTABLE.GetString("ui_upgrade"));
            }

            // The portrait is looked up under Portraits by the unit's PrefId. A missing resource
            // leaves the texture null, because of the "as" cast.
            Object portraitTex = Resources.Load("Portraits/" + unit.PrefId);
            Portrait.texture = portraitTex as Texture;
            Refresh();
        }
    }
}
