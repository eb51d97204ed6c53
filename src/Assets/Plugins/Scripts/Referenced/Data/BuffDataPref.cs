/*
 * Maps a level to a buff's life and two parameters by interpolating between Inspector-set Min and
 * Max values. The level is divided by SkillDataPref.MAX_LEVEL, so all three getters share the same
 * level scale as skills and items.
 */
using UnityEngine;
namespace Game
{
    public class BuffDataPref : MonoBehaviour
    {
        public EBuffType Type;

        public float Param1Min;
        public float Param1Max;
        public float Param2Min;
        public float Param2Max;
        public float LifeMin = 1f;
        public float LifeMax = 1f;

        public float GetLife(int level)
        {
            // Level 0 gives the Min value and level MAX_LEVEL gives the Max value; Mathf.Lerp
            // clamps its factor, so higher levels stay at Max and negative levels at Min.
            float lerp = level / (float)SkillDataPref.MAX_LEVEL;
            return Mathf.Lerp(LifeMin, LifeMax, lerp);
        }
        public float GetParam1(int level)
        {
            float lerp = level / (float)SkillDataPref.MAX_LEVEL;
            return Mathf.Lerp(Param1Min, Param1Max, lerp);
        }
        public float GetParam2(int level)
        {
            float lerp = level / (float)SkillDataPref.MAX_LEVEL;
            return Mathf.Lerp(Param2Min, Param2Max, lerp);
        }
    }
}
