/*
 * Top unit screen that holds the skill grid, skill and reborn detail popups, and status panel.
 * PreInit passes the unit on to the child panels before it is stored here. Activate refreshes the
 * button and cost state. OnClickSkillRow sends a clicked row either to the skill popup or to the
 * reborn popup.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
    public class UIUnitPanel : MonoBehaviour
    {
        protected UnitData _unit;

        public UISkillDetail SkillDetail;
        public UIRebornDetail RebornDetail;
        public UISkillPanel SkillPanel;
        public UIStatusPanel StatusPanel;

        public TextMeshProUGUI Name;
        public GameObject UpgradeIdentifier;

        /// <summary>
        /// The children get the unit before _unit is set. None of them reads it from this panel.
        /// </summary>
        public void PreInit(UnitData unit)
        {
            SkillPanel.PreInit(unit);
            SkillDetail.PreInit(unit);
            StatusPanel.PreInit(unit);
            _unit = unit;
            Name.text = LOCTABLE.GetString("ui_name_" + unit.PrefId.ToLower());
        }

        public bool CanUpgrade()
        {
            return StatusPanel.CanUpgrade();
        }

        public void Activate()
        {
            this.gameObject.SetActive(true);
            SkillPanel.Activate();
            SkillPanel.RefreshAllButtons();
            // At tutorial step 2, the highlight moves from the menu's unit button to this panel's
            // upgrade marker.
            if (MenuUIManager.Instance._tutorial == 2)
            {
                MenuUIManager.Instance.MenuButtonMgr.UnitIdentifier.gameObject.SetActive(false);
                this.UpgradeIdentifier.gameObject.SetActive(true);
            }
            StatusPanel.Refresh();
            StatusPanel.RefreshCost();
        }

        public void OnClickSkillRow()
        {
            GameObject selectGO = EventSystem.current.currentSelectedGameObject;
            if (selectGO == null) return;

            // The clicked button has to sit two levels below its UISkillRow. A different hierarchy
            // gives a null row here.
            UISkillRow row = selectGO.transform.parent.parent.GetComponent<UISkillRow>();
            if (row.Type == UISkillRow.EType.Skill || row.Type == UISkillRow.EType.Awake)
            {
                // Skill and awake rows open the skill popup with home set to false, so a tutorial
                // started from here returns to Menu.
                SkillDetail.Activate(row.Data , false);
            }
            else
            {
                RebornDetail.Activate(_unit);
            }
        }

        public void OnClose()
        {
            this.gameObject.SetActive(false);
        }
        void Start()
        {

        }

        void Update()
        {

        }
    }
}
