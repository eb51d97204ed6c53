/*
 * Builds and drives the row of skill pins for one unit. Init clones SkillPinPrefab under Group
 * once for each skill in the unit's SkillMgr.SkillList and initializes each clone with its index.
 * The index-based methods forward gauge and feedback calls to the matching pin. SetTutorial
 * unlocks, shines and marks pins one at a time as tutorial steps advance. When the battle is in
 * its tutorial and the player hasn't finished it, every pin starts locked.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;


namespace Game
{
	public class UISkillBar : MonoBehaviour
	{
        public HorizontalLayoutGroup Group;
        public UISkillPin SkillPinPrefab;

        [HideInInspector]
        public List<UISkillPin> SkillPins = new List<UISkillPin>();

        public Transform Portrait;
        protected UnitData _unit;

        public void ShowAvailable(int index)
        {
            // Only the upper bound is checked, so callers must pass a non-negative index; the same
            // holds for the next three methods.
            if (index >= SkillPins.Count)
                return;

            SkillPins[index].ShowAvailable();
        }

        public void ShowUnAvailable(int index)
        {
            if (index >= SkillPins.Count)
                return;

            SkillPins[index].ShowUnAvailable();
        }

        public void RefreshGauge(int index, int curGauge)
        {
            if (index >= SkillPins.Count)
                return;

            SkillPins[index].RefreshGauge(curGauge);
        }

        public void ConsumeGauge(int index, int curGauge)
        {
            if (index >= SkillPins.Count)
                return;

            SkillPins[index].ConsumeGauge(curGauge);
        }

        public void Init(UnitData unit)
        {
            _unit = unit;
            SkillPins.Clear();

            var skillCount = unit.SkillMgr.SkillList.Count;
            for (int i = 0; i < skillCount; ++i)
            {
                GameObject skillPin = GameObject.Instantiate(SkillPinPrefab.gameObject, Vector3.zero, Quaternion.identity);
                skillPin.transform.SetParent(Group.transform);
                // The clone is activated explicitly because the prefab is deactivated after
                // cloning and may already be inactive from an earlier Init.
                skillPin.gameObject.SetActive(true);
                // Each clone keeps the prefab's scale and starts at zero local position, leaving
                // placement to the layout group.
                skillPin.transform.localScale = SkillPinPrefab.transform.localScale;
                skillPin.transform.localPosition = Vector3.zero;

                UISkillPin comp = skillPin.gameObject.GetComponent<UISkillPin>();
                SkillPins.Add(comp);
                comp.Init(unit, i);
            }
            SkillPinPrefab.gameObject.SetActive(false);
            // Forces the horizontal layout to place the new children immediately.
            Group.SetLayoutHorizontal();

            if (GameManager.BattleMgr.InTutorial && !GameManager.Instance.PlayerData.TutorialBattleFinished)
            {
                foreach (var pin in SkillPins)
                {
                    // SetLock(true) deactivates each pin; SetTutorial or SetSkillIconAvailable
                    // makes them visible again.
                    pin.SetLock(true);
                }
            }
        }

        public void SetSkillIconAvailable()
        {
            // Unlocks and unmarks the first four pins only, so at least four pins are needed; any
            // further pins stay as they are.
            SkillPins[0].SetLock(false);
            SkillPins[1].SetLock(false);
            SkillPins[2].SetLock(false);
            SkillPins[3].SetLock(false);
            SkillPins[0].SetIdentifier(false);
            SkillPins[1].SetIdentifier(false);
            SkillPins[2].SetIdentifier(false);
            SkillPins[3].SetIdentifier(false);
        }

        public void SetTutorial(int step)
        {
            // Odd steps 1, 2, 4, 6, 8 and 10 unlock, shine and mark one pin, in the order 0, 1, 2,
            // 3, 5, 4. Steps 3, 5, 7, 9 and 11 remove the previous marker, and step 2 clears pin
            // 0's marker itself. Steps 8 to 11 need at least six pins, and steps outside 1..11 do
            // nothing.
            if (step == 1)
            {
                SkillPins[0].SetLock(false);
                SkillPins[0].DoBrightShine();
                SkillPins[0].SetIdentifier(true);
            }
            else if (step == 2)
            {
                SkillPins[0].SetIdentifier(false);

                SkillPins[1].SetLock(false);
                SkillPins[1].DoBrightShine();
                SkillPins[1].SetIdentifier(true);
            }
            else if (step == 3)
            {
                SkillPins[1].SetIdentifier(false);
            }
            else if (step == 4)
            {
                SkillPins[2].SetLock(false);
                SkillPins[2].DoBrightShine();
                SkillPins[2].SetIdentifier(true);
            }
            else if (step == 5)
            {
                SkillPins[2].SetIdentifier(false);
            }
            else if (step == 6)
            {
                SkillPins[3].SetLock(false);
                SkillPins[3].DoBrightShine();
                SkillPins[3].SetIdentifier(true);
            }
            else if (step == 7)
            {
                SkillPins[3].SetIdentifier(false);
            }
            else if (step == 8)
            {
                SkillPins[5].SetLock(false);
                SkillPins[5].DoBrightShine();
                SkillPins[5].SetIdentifier(true);
            }
            else if (step == 9)
            {
                SkillPins[5].SetIdentifier(false);
            }
            else if (step == 10)
            {
                SkillPins[4].SetLock(false);
                SkillPins[4].DoBrightShine();
                SkillPins[4].SetIdentifier(true);
            }
            else if (step == 11)
            {
                SkillPins[4].SetIdentifier(false);
            }
        }
    }
}
