/*
 * Fills a popup with one skill's details: icon, localised name, description, trigger type, and
 * level, power and cooldown at the current level next to the same values at MAX_LEVEL. Activate
 * stores the skill and whether the popup was opened from home. OnTutorial later reads both to
 * choose the tutorial skill and the scene to return to. The tutorial button follows the lock state
 * of the unit selected in HomeMenu.
 */
using UnityEngine;
using System.Text;
using TMPro;
using UnityEngine.UI;
using System;

namespace Game
{
    public class UISkillDetail : MonoBehaviour
    {
        public TextMeshProUGUI Desc;
        public TextMeshProUGUI Level;
        public TextMeshProUGUI LevelNext;
        public TextMeshProUGUI Gauge;
        public TextMeshProUGUI Power;
        public TextMeshProUGUI PowerNext;
        public TextMeshProUGUI CD;
        public TextMeshProUGUI CDNext;
        public TextMeshProUGUI TitleName;
        public TextMeshProUGUI Trigger;
        public RawImage Icon;

        public UICommonButton TutorialButton;


        /// <summary>
        /// Set by Activate and used by OnTutorial to find the skill's index.
        /// </summary>
        protected SkillData _skillData;

        /// <summary>
        /// True when opened from home. OnTutorial uses it to choose Home or Menu as the scene the
        /// tutorial loads from.
        /// </summary>
        protected bool _isHome;

        public void PreInit(UnitData unit)
        {
        }

        public void Activate(SkillData skill , bool home )
        {
            _isHome = home;
            gameObject.SetActive(true);
            _skillData = skill;
            // The icon path is "UI/" plus the lower-cased asset name. If it is missing, the error
            // is logged and the previous texture stays.
            UnityEngine.Object icon = Resources.Load( "UI/" + _skillData.DataPref.name.ToLower() );
            if( icon == null)
            {
                Debug.LogError("skill icon doesn't exit:"+ _skillData.DataPref.name.ToLower());
            }
            else
            {
                Icon.texture = icon as Texture;
            }
            string q = LOCTABLE.GetString( skill.DataPref.name.ToLower() + "_desc");
            // The Desc object must carry a LOCText component. Replace(skill) fills the
            // description's placeholders from this skill.
            LOCText text = Desc.gameObject.GetComponent<LOCText>();
            text.LOCValue = q;
            text.Replace(skill);
            Trigger.text = LOCTABLE.GetString("ui_"+skill.DataPref.TriggerType.ToString().ToLower());
            TitleName.text = LOCTABLE.GetString(skill.DataPref.name.ToLower() + "_name");
            Level.text = skill.Level.ToString();
            // The "next" columns always show MAX_LEVEL values, not current level + 1. Example: at
            // level 3 with MAX_LEVEL 10, Power shows GetPower(3) and PowerNext shows GetPower(10).
            int nextLevel = SkillDataPref.MAX_LEVEL;
            LevelNext.text = nextLevel.ToString();
            Gauge.text = skill.MaxGauge.ToString();
            Power.text = skill.DataPref.GetPower(skill.Level).ToString("0.0");
            PowerNext.text = skill.DataPref.GetPower(nextLevel).ToString("0.0");
            CD.text = skill.DataPref.GetCD(skill.Level).ToString("0.0") + "s";
            CDNext.text = skill.DataPref.GetCD(nextLevel).ToString("0.0") + "s";

            // The button state is set only when both the button and a HomeMenu instance exist.
            // Elsewhere the button keeps its previous state.
            if( TutorialButton != null && HomeMenu.Instance != null)
            {
                if (HomeMenu.Instance._curSelectUnit.IsLocked)
                {
                    TutorialButton.SetLocked(string.Empty);
                }
                else
                {
                    TutorialButton.SetNoraml(string.Empty);
                }
            }

            SoundManager.Play("audio_ui_click|Common");
        }

        public void Close()
        {
            gameObject.SetActive(false);
            SoundManager.Play("audio_ui_close|Common");
        }

        /// <summary>
        /// Refuses when the selected home unit is locked, which matches the locked look set in
        /// Activate. After confirmation it makes the battle unit the practice unit, records the
        /// skill's index and loads the skill tutorial scene.
        /// </summary>
        public void OnTutorial()
        {
            if( TutorialButton != null && HomeMenu.Instance != null)
            {
                if (HomeMenu.Instance._curSelectUnit.IsLocked)
                {
                    return;
                }
            }
            CommonUIManager.Instance.Ask("ui_ask_tutorial", () =>
            {
                GameManager.Instance.PlayerData.PracticeUnit = GameManager.Instance.PlayerData.BattleUnit;
                // The index comes from the current player's skill manager, so _skillData has to
                // belong to that player's skills.
                GameManager.Instance.SkillTutorial = GameManager.Instance.PlayerData.Player.SkillMgr.GetSkillIndex(_skillData);
                if (!_isHome)
                {
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Menu, LoadingManager.ETarget.Battle, "Scenes/Battle/Tutorial_Skill", 1.0f, 0.0f);
                }
                else
                {
                    GameManager.Instance.LoadingMgr.LoadScene(LoadingManager.ETarget.Home, LoadingManager.ETarget.Battle, "Scenes/Battle/Tutorial_Skill", 1.0f, 0.0f);
                }
            }, () =>
            {

            }, true);
        }
    }
}
