/*
 * Shows the solar wing detail for a unit, with the text and level both derived from its Reborn
 * count.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CodeStage.AntiCheat.ObscuredTypes;

namespace Game
{
    public class UIRebornDetail : MonoBehaviour
    {
        public TextMeshProUGUI SolorInfo;
                
        protected UnitData _unit;

        public TextMeshProUGUI Level;

        public void Activate(UnitData unit)
        {
            _unit = unit;
            gameObject.SetActive(true);
            
            string info = LOCTABLE.GetString("ui_solar_wing_detail");            

            string num = "30%";
            // Reborn 0 shows 30%, 1 shows 60%, and any other value shows 100%, including negatives
            // and values above 2.
            if(unit.Reborn == 0)
            {
                num = "30%";
            }
            else if(unit.Reborn == 1)
            {
                num = "60%";
            }
            else if (unit.Reborn == 2)
            {
                num = "100%";
            }
            else
            {
                num = "100%";
            }

            // The localized template holds the placeholder that is replaced with the percentage.
            SolorInfo.text = info.Replace("|param|", num);
            
            int level = _unit.Reborn + 1;
            // The displayed level is Reborn + 1, capped at 3, so Reborn 5 shows "Lv.3".
            if (level > 3)
                level = 3;
            Level.text = "Lv." + level.ToString();
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }
    }
}
