/*
 * Drives one row of the skill menu, which shows either a skill (optionally with an unlock step) or
 * the unit's reborn option. Activate must run first: it stores the skill, unit and owning panel
 * that every other method reads, fills the labels and sets the button state. OnUpgrade is the
 * button handler. For a skill it spends player Exp on one level, saves, and has the owning panel
 * refresh all rows. For the reborn row it asks for confirmation and triggers the player's reborn.
 * Button states come from comparing the next level's Exp cost with the player's current Exp.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UISkillRow : MonoBehaviour
    {
        /// <summary>
        /// Chooses the branch that Activate and OnUpgrade take; a Reborn row shows reborn info and
        /// a reborn count instead of skill labels.
        /// </summary>
        public enum EType
        {
            Skill,//normal skill
            Reborn,
            Awake,//normal skill with awake button
        }

        public int Index;
        public EType Type = EType.Skill;

        public RawImage Icon;
        public Image Flash;
        public TextMeshProUGUI TName;
        public TextMeshProUGUI TLevel;
        public TextMeshProUGUI TCD;
        public TextMeshProUGUI TControl;
        public UICommonButton Button;

        public TextMeshProUGUI RebornInfo;

        public Image CoinImg;
        public Image GemImg;

        public TextMeshProUGUI LevelGoldCost;

        /// <summary>
        /// Set only by Activate, so the refresh and upgrade methods need Activate to have run
        /// before them.
        /// </summary>
        protected SkillData _skillData;
        protected UnitData _unit;
        protected UISkillPanel _owner;

        public SkillData Data { get { return _skillData; } }

        /// <summary>
        /// The button is enabled only when the unit has reached REBORN_LEVEL and has reborn fewer
        /// than 3 times. For example, Reborn 3 keeps it locked at any level. OnUpgrade repeats the
        /// same test before asking.
        /// </summary>
        public void RefreshRebornButton ()
        {
            if( _unit.Level >= UnitData.REBORN_LEVEL 
                && _unit.Reborn< 3 )
            {
                Button.SetNoraml(LOCTABLE.GetString("ui_reborn"));
            }
            else
            {
                Button.SetLocked(LOCTABLE.GetString("ui_reborn_unlock"));
            }
        }

        public void RefreshAwakeButton ()
        {
            // A locked skill shows the gem icon and the unlock button. Once unlocked, it shows the
            // coin icon and the usual upgrade state.
            if (_skillData.Locked )
            {
                CoinImg.gameObject.SetActive(false);
                GemImg.gameObject.SetActive(true);
                Button.SetEx( LOCTABLE.GetString("ui_unlock"));
            }
            else
            {
                CoinImg.gameObject.SetActive(true);
                GemImg.gameObject.SetActive(false);
                RefreshCostLock();
            }
        }
        public void RefreshCostLock()
        {
            // The cost is for the next level. For example, at level 4 it is GetSkillExp(5,
            // PrefId).
            int cost = GameDef.GetSkillExp(_skillData.Level + 1, _skillData.PrefId);
            int exp = GameManager.Instance.PlayerData.Exp;
            // Max level is tested before affordability, so a maxed skill reads "max level"
            // whatever the player's Exp.
            if (_skillData.Level == SkillDataPref.MAX_LEVEL)
            {
                Button.SetLocked(LOCTABLE.GetString("ui_max_level"));
                LevelGoldCost.text = "-";
            }
            else if (cost > exp)
            {
                Button.SetLocked(LOCTABLE.GetString("ui_upgrade"));
            }
            else
            {
                Button.SetNoraml(LOCTABLE.GetString("ui_upgrade"));
            }
        }

        public void OnUpgrade()
        {
            if ( Type == EType.Skill || Type == EType.Awake )
            {
                // Unlocking spends no Exp and does not level the skill. The flag is cleared and
                // saved only when the player confirms, and cancelling does nothing.
                if (Type == EType.Awake && _skillData.Locked )
                {
                    CommonUIManager.Instance.Ask("ui_ask_unlock_skill", () =>
                    {
                        _skillData.Locked = false;
                        GameManager.Instance.PlayerData.Save(GameManager.Instance.PlayerData.Player.PrefId);
                        RefreshAwakeButton();

                    }, () =>
                    {

                    }, true);
                    return;
                }
                int cost = GameDef.GetSkillExp(_skillData.Level + 1, _skillData.PrefId);
                int exp = GameManager.Instance.PlayerData.Exp;
                // The handler re-checks the spend rather than relying on the button look. For
                // example, with Exp 50 and cost 80 it returns with nothing changed.
                if(_skillData.Level == SkillDataPref.MAX_LEVEL || cost > exp)
                {
                    return;
                }
                if (Flash != null && _skillData.Level < SkillDataPref.MAX_LEVEL)
                {
                    // The flash is reset to transparent and any running tween on it is killed
                    // first. Repeated taps then restart one 0.1s fade up to 0.8 alpha and a 0.1s
                    // fade back, rather than stacking tweens.
                    Flash.color = new Color(Flash.color.r, Flash.color.g, Flash.color.b, 0.0f);
                    DOTween.Kill(Flash, false);
                    Sequence s = DOTween.Sequence().SetTarget(Flash);
                    s.Append(Flash.DOFade(0.8f, 0.1f).SetEase(Ease.OutQuad));
                    s.Append(Flash.DOFade(0.0f, 0.1f).SetEase(Ease.InQuad));
                }
                // The cost was computed before Upgrade, so the player pays for the level just
                // reached. The label below then shows the price of the level after that.
                _skillData.Upgrade();
                //cost
                GameManager.Instance.PlayerData.Exp -= cost;
                GameManager.Instance.PlayerData.Save(_unit.PrefId);

                MenuUIManager.Instance.RefreshGemGold();
                LevelGoldCost.text = GameDef.GetSkillExp(_skillData.Level + 1 , _skillData.PrefId).ToString();
                TLevel.text = _skillData.Level + "/" + SkillDataPref.MAX_LEVEL;
                GameManager.Instance.PlayerData.Save(_unit.PrefId);
                // The unit's stats and the other rows depend on the new skill level and the
                // remaining Exp, so the status panel and every row of the owning panel are
                // refreshed.
                MenuUIManager.Instance.UnitPanel.StatusPanel.Refresh();
                _owner.RefreshAllButtons();
            }
            else
            {
                //check if we are allowed to reborn
                if( _unit.Level >= UnitData.REBORN_LEVEL 
                    && _unit.Reborn<3)
                {
                    // On confirmation, the menu environment's player performs the reborn and the
                    // menu buttons close; this row is not refreshed here.
                    CommonUIManager.Instance.Ask("ui_ask_reborn", () =>
                    {
                        GameManager.EnvMenu.Player.Reborn();
                        MenuUIManager.Instance.MenuButtonMgr.Close();
                    },()=>
                    {

                    }, true );
                }
                return;
            }
            // Reached only after a completed skill upgrade, because the unlock, refused and reborn
            // paths all return earlier.
            SoundManager.Play("audio_ui_buy|Common");
        }

        public void Activate(SkillData skill, UnitData unit , UISkillPanel owner)
        {
            _owner = owner;
            _skillData = skill;
            _unit = unit;
            if ( Type == EType.Skill || Type == EType.Awake )
            {
                TName.text = LOCTABLE.GetString(skill.DataPref.name.ToLower() + "_name");
                TLevel.text = skill.Level + "/" + SkillDataPref.MAX_LEVEL;
                TCD.text = skill.CDTime + "s";
                TControl.text = LOCTABLE.GetString("ui_" + skill.DataPref.TriggerType.ToString().ToLower());

                // The icon is loaded from Resources under the lowercased data name. If it is
                // missing, an error is logged and the previous texture stays.
                Object icon = Resources.Load("UI/" + _skillData.DataPref.name.ToLower());
                if (icon == null)
                {
                    Debug.LogError("skill icon doesn't exit:" + _skillData.DataPref.name.ToLower());
                }
                else
                {
                    Icon.texture = icon as Texture;
                }
                // These run in order, and each can override the previous one. The Awake refresh
                // may replace the cost state with the unlock button, and the max-level check below
                // sets "max level" last.
                RefreshCostLock();
                if( Type == EType.Awake )
                {
                    RefreshAwakeButton();
                }
                if (_skillData.Level ==SkillDataPref.MAX_LEVEL)
                {
                    Button.SetLocked(LOCTABLE.GetString("ui_max_level"));
                    LevelGoldCost.text = "-";
                }
                else
                {
                    LevelGoldCost.text = GameDef.GetSkillExp(_skillData.Level + 1 , _skillData.PrefId).ToString();
                }
            }
            else
            {
                TName.text =  LOCTABLE.GetString("ui_reborn");
                RebornInfo.text = LOCTABLE.GetString("ui_reborn_info");
                // Shows the reborn count out of a fixed 3, matching the limit in
                // RefreshRebornButton.
                TLevel.text = _unit.Reborn + "/3";
                RefreshRebornButton();
            }

        }
    }
}
