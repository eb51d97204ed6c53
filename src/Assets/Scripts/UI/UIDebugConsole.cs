/*
 * Provides a debug-only panel that overwrites saved player values from typed text. Most handlers
 * work on the unit picked in the SelectPlayer dropdown, change one field, and then save under a
 * key built from that dropdown index. The panel reaches other code through the static Instance,
 * which is set in Awake.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game
{
    // basically, we use this to set values
    public class UIDebugConsole : MonoBehaviour
    {

        public TMP_Dropdown SelectPlayer;
        public TMP_InputField LevelInput;
        public TMP_InputField ExpInput;
        public TMP_InputField GemInput;
        public TMP_InputField RebornInput;
        public TMP_InputField AidInput;
        public TMP_InputField StageInput;
        public TMP_InputField ItemInput1;
        public TMP_InputField ItemInput2;
        public TMP_InputField ItemInput3;

        /// <summary>
        /// Set in Awake, so it stays null until this component has awoken. If there are several
        /// consoles, the one that awoke last wins.
        /// </summary>
        protected static UIDebugConsole _instance;
        public static UIDebugConsole Instance { get { return _instance; } }

        void Awake()
        {
            _instance = this;
        }

        public void Activate()
        {
            // Outside development builds, the panel never opens.
            if (Debug.isDebugBuild == false)
                return;

            gameObject.SetActive(true);
            
            // Preselects the unit currently used for battle, so the edits below target it by
            // default.
            SelectPlayer.value = GameManager.Instance.PlayerData.BattleUnit;
        }

        public void OnSetLevel()
        {
            UnitData unit = GameManager.Instance.PlayerData.Units[SelectPlayer.value];
            // int.Parse throws on empty or non-numeric text, so the value is changed and saved
            // only when the field holds a valid integer.
            unit.Level = int.Parse(LevelInput.text);
            // The save key is the one-based unit slot, so dropdown index 0 saves as "P1".
            GameManager.Instance.PlayerData.Save("P" + (SelectPlayer.value + 1).ToString());
        }

        public void OnSetExp()
        {
            GameManager.Instance.PlayerData.Exp = int.Parse(ExpInput.text);
        }

        public void OnSetGem()
        {
            GameManager.Instance.PlayerData.Gems = int.Parse(GemInput.text);
            GameManager.Instance.PlayerData.Save("Gems");
        }

        public void OnSetReborn()
        {
            UnitData unit = GameManager.Instance.PlayerData.Units[SelectPlayer.value];
            unit.Reborn = int.Parse(RebornInput.text);
            unit.RefreshDataPref();
            GameManager.Instance.PlayerData.Save("P" + (SelectPlayer.value + 1).ToString());
        }

        public void OnSetAid()
        {
            GameManager.Instance.PlayerData.PartnerId = int.Parse(AidInput.text);
        }

        public void OnSetStage()
        {
            UnitData unit = GameManager.Instance.PlayerData.Units[SelectPlayer.value];
            unit.CurStage = int.Parse(StageInput.text);
            GameManager.Instance.PlayerData.Save("P" + (SelectPlayer.value + 1).ToString());
        }

        public void OnSetItems()
        {            
            UnitData unit = GameManager.Instance.PlayerData.Units[SelectPlayer.value];
            // The item list is cleared first, so the three fields replace the unit's items instead
            // of adding to them.
            unit.ItemMgr.ItemList.Clear();

            if(!string.IsNullOrEmpty(ItemInput1.text))
                unit.ItemMgr.AddItem("Item" + ItemInput1.text);

            if (!string.IsNullOrEmpty(ItemInput2.text))
                unit.ItemMgr.AddItem("Item" + ItemInput2.text);

            if (!string.IsNullOrEmpty(ItemInput3.text))
                unit.ItemMgr.AddItem("Item" + ItemInput3.text);

            GameManager.Instance.PlayerData.Save("P" + (SelectPlayer.value + 1).ToString());
        }

        public void ResetSkill()
        {
            UnitData unit = GameManager.Instance.PlayerData.Units[SelectPlayer.value];
            // Sets every skill of the selected unit back to level 0 and then saves that unit's
            // slot.
            foreach (SkillData skill in unit.SkillMgr.SkillList)
            {
                skill.Level = 0;
            }
            GameManager.Instance.PlayerData.Save("P" + (SelectPlayer.value + 1).ToString());
        }

        public void OnClose()
        {
            gameObject.SetActive(false);
        }

        public void DeleteData()
        {
            GameManager.Instance.PlayerData.DeleteData();
        }
    }
}
