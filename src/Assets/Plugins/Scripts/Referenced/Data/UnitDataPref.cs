/*
 * Holds one unit template's base and per-level growth values and writes that template's attributes
 * for a given level into a UnitAttribute, resetting its bonus fields to neutral values.
 */
using UnityEngine;

namespace Game
{
    //单位是模板生成的单位成长数据
    public class UnitDataPref : MonoBehaviour
    {
        public string Name;
        public float AgiGrow = 0;
        public float BaseAgi = 1;
        public int BaseHP = 100;
        public float HpGrow = 4;
        public int BaseAtk = 90;
        public float AtkGrow = 4;
        public void ResetAttribute(ref UnitAttribute attr, int level)
        {
            // HP growth is scaled by a level tier, and each later check overrides the earlier one:
            // with the defaults, level 40 gives 1.5, so Hp = 100 + 4*40*1.5 = 340.
            float evolveMul = 1;
            if (level > 16)
                evolveMul = 1.1f;

            if (level > 30)
                evolveMul = 1.5f;

            if (level > 50)
                evolveMul = 1.8f;


            attr.Hp = Mathf.RoundToInt(BaseHP + HpGrow * level * evolveMul);
            // Attack and agility grow linearly, without the tier multiplier.
            attr.Atk = Mathf.RoundToInt(BaseAtk + AtkGrow * level);
            attr.DamageAddition = 0;
            attr.DamageCut = 0;
            attr.AnimSpeedMultiplier = 1;
            attr.CDReduction = 0;
            attr.AgiSpeed = BaseAgi + AgiGrow * level;
        }
    }
}
