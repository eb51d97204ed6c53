/*
 * Turns an item's Inspector-set stat ranges into per-level stats and prices. Each stat getter
 * interpolates from its "1" field to its "2" field by level / SkillDataPref.MAX_LEVEL, clamped to
 * that range. The price getters branch on Type: the upgrade cost grows linearly with the level,
 * and the sell price sums every upgrade cost up to the level.
 */
using UnityEngine;

namespace Game
{
    //道具配置数据
    public class ItemDataPref : MonoBehaviour
    {
        public enum EType
        {
            Normal,
            Rare
        }

        public const int RARE_ITEM_COUNT = 12;
        public const int NORMAL_ITEM_COUNT = 8;
        public const int NORMAL_PRIZE = 1500;
        public const int RARE_PRIZE = 100;
        public const int NORMAL_UPGRADE_PRIZE = 1500;
        public const int RARE_UPGRADE_PRIZE = 50;
        public ItemDataPref.EType Type = EType.Normal;
        public int Hp1;
        public int Hp2;
        public int Atk1;
        public int Atk2;
        public float DamageAddition1;
        public float DamageAddition2;
        public float DamageCut1;
        public float DamageCut2;
        public float Agi1;
        public float Agi2;
        public float CDReduction1 = 0;
        public float CDReduction2 = 0;
        public string BornBuff = string.Empty;
        public string Name = "Hero Shield";

        public int GetHP(int level)
        {
            // The interpolated value is cast to int, which truncates: with Hp1 100, Hp2 200 and
            // level 1 of 3, 133.33 becomes 133.
            return (int)Mathf.Lerp(Hp1, Hp2, level / (float) SkillDataPref.MAX_LEVEL);
        }
        public int GetAtk(int level)
        {
            return (int)Mathf.Lerp(Atk1, Atk2, level / (float) SkillDataPref.MAX_LEVEL);
        }
        public float GetDamageAddition(int level)
        {
            return Mathf.Lerp(DamageAddition1, DamageAddition2, level / (float)SkillDataPref.MAX_LEVEL);
        }
        public float GetDamageCut(int level)
        {
            return Mathf.Lerp(DamageCut1, DamageCut2, level / (float)SkillDataPref.MAX_LEVEL);
        }
        public float GetAgi(int level)
        {
            return Mathf.Lerp(Agi1, Agi2, level / (float) SkillDataPref.MAX_LEVEL);
        }
        /// <summary>
        /// The sell price is half of the base price plus every upgrade paid so far. For a Normal
        /// item at level 2, the upgrades cost 1500 + 3000 = 4500, giving (1500 + 4500) / 2 = 3000.
        /// For a Rare item at level 2, the upgrades cost 50 + 100 = 150, giving (100 + 150) / 2 =
        /// 125.
        /// </summary>
        public int GetSellPrize(int level)
        {
            if (Type == EType.Normal)
            {
                int prize = 0;
                // At level 0 or below this loop does not run, so the result is half the base price
                // alone: 750 for Normal and 50 for Rare.
                for (int i = 1; i <= level; i++)
                {
                    prize += GetUpdatePrize(i);
                }
                return Mathf.RoundToInt((NORMAL_PRIZE + prize) / 2f);
            }
            else
            {
                int prize = 0;
                for (int i = 1; i <= level; i++)
                {
                    prize += GetUpdatePrize(i);
                }
                return Mathf.RoundToInt((RARE_PRIZE + prize) / 2f);
            }
        }
        /// <summary>
        /// The cost of reaching a given level is the per-type unit times that level, so Normal
        /// level 3 costs 4500 and Rare level 3 costs 150.
        /// </summary>
        public int GetUpdatePrize(int level)
        {
            if (Type == EType.Normal)
            {
                return NORMAL_UPGRADE_PRIZE * level;
            }
            else
            {
                return RARE_UPGRADE_PRIZE * level;
            }
        }

        public float GetCDReduction(int level)
        {
            return Mathf.Lerp(CDReduction1, CDReduction2, level / (float)SkillDataPref.MAX_LEVEL);
        }
    }
}
