/*
 * Adds a fixed set of attribute offsets to a given UnitAttribute, field by field. Nothing guards
 * repeat calls, so applying it twice to the same attribute adds the offsets twice.
 */
using UnityEngine;
namespace Game
{
    [System.Serializable]
    public class UnitDataFix
    {
        public UnitAttribute FixData;
        public void ApplyAttribute(UnitAttribute attr)
        {
            attr.AgiSpeed += FixData.AgiSpeed;
            attr.Hp += FixData.Hp;
            attr.Atk += FixData.Atk;
            attr.DamageAddition += FixData.DamageAddition;
            attr.DamageCut += FixData.DamageCut;
            attr.AnimSpeedMultiplier += FixData.AnimSpeedMultiplier;
            attr.CDReduction += FixData.CDReduction;
        }
    }
}
