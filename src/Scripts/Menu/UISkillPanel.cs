/*
 * Fills a unit's skill grid. Each row in Skills takes the skill at its own Index, the awake row
 * takes skill slot 4, and the reborn row gets no skill. PreInit must run before RefreshAllButtons,
 * which updates the cost and lock states of these rows and then the status panel's cost.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UISkillPanel : MonoBehaviour
    {
        public GridLayoutGroup Grid;
        public UISkillRow[] Skills;
        public UISkillRow RebornRow;
        public UISkillRow AwakeRow;

        protected UnitData _unit;

        public void PreInit(UnitData unit)
        {
            _unit = unit;
            for (int t = 0; t < Skills.Length; ++t)
            {
                // Each row's Index has to be a valid position in the unit's SkillList.
                SkillData skill = unit.SkillMgr.SkillList[Skills[t].Index];
                Skills[t].Activate(skill, _unit , this);
            }
            // The reborn row has no skill, so it gets null and is driven by the unit alone.
            RebornRow.Activate(null , _unit, this);
            AwakeRow.Activate(unit.SkillMgr.SkillList[4], _unit, this);
            Grid.SetLayoutVertical();
        }

        //this is because exp changed===>button state changed
        public void RefreshAllButtons()
        {
            foreach (UISkillRow o in Skills)
            {
                o.RefreshCostLock();
            }
            AwakeRow.RefreshAwakeButton();
            MenuUIManager.Instance.UnitPanel.StatusPanel.RefreshCost();
        }

        public void Activate()
        {
            gameObject.SetActive(true);
        }
    }
}
