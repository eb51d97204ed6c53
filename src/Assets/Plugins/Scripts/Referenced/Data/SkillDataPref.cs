/*
 * Stores a skill's trigger, name, start cooldown and Min/Max ranges, and maps a level to gauge
 * size, cooldown, power and one parameter. Each getter linearly interpolates between its pair at
 * level / MAX_LEVEL.
 */
using UnityEngine;

namespace Game
{
    [System.Serializable]
    //技能数据 每个技能都具有的基本属性
    public class SkillDataPref : MonoBehaviour
    {
        /// <summary>
        /// Static and not const, so all skill, buff and item level scales read this one shared
        /// value; changing it rescales every getter at once.
        /// </summary>
        public static int MAX_LEVEL = 3;
        public ESkillTrigger TriggerType;
        public string SkillName = "LightningDash";
        public float StartCD = -1;
        public int MaxGaugeMin = 3;
        public int MaxGaugeMax = 3;
        public float CDTimeMin = 1;
        public float CDTimeMax = 1;
        public float PowerMin = 1;
        public float PowerMax = 1;
        public float Param1Min;     //冲锋距离
        public float Param1Max = 1;

        public int GetMaxGauge(int level)
        {
            float lerp = level / (float)MAX_LEVEL;
            float maxGauge = Mathf.Lerp(MaxGaugeMin, MaxGaugeMax, lerp);
            // The gauge is rounded to a whole number: with MaxGaugeMin 3, MaxGaugeMax 6 and level
            // 1, the lerp gives 4.0, which stays 4.
            return Mathf.RoundToInt(maxGauge);
        }
        public float GetCD(int level)
        {
            float lerp = level / (float)MAX_LEVEL;
            return Mathf.Lerp(CDTimeMin, CDTimeMax, lerp);
        }

        public float GetPower(int level)
        {
            float lerp = level / (float)MAX_LEVEL;
            return Mathf.Lerp(PowerMin, PowerMax, lerp);
        }
        public float GetParam1(int level)
        {
            float lerp = level / (float)MAX_LEVEL;
            return Mathf.Lerp(Param1Min, Param1Max, lerp);
        }
    }
}
