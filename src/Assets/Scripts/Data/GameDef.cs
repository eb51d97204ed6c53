/*
 * Holds build-wide settings and balance formulas: the store choice and store links, physics layer
 * indices and party tags, and static methods that turn a stage, level or skill into an experience
 * amount and a character prefab id into a price.
 */
using UnityEngine;

namespace Game
{
    public class GameDef
    {
        public enum EStore
        {
            Apple,
            Google,
            TapTap,
        }
        public const string APPLE_STORE_URL = "http://itunes.apple.com/app/id<APPLE_APP_ID>";
        public const string GOOGLEPLAY_URL = "https://play.google.com/store/apps/details?id=<ANDROID_PACKAGE_ID>";
        public const string TAPTAP_URL = "https://www.taptap.com/app/<TAPTAP_APP_ID>";
        public const string SUPPORT_EMAIL = "support@gamestudio.example";
        public static string GAME_VERSION = "1.1.0";
        public static EStore BUILD_STORE = EStore.Google;
        public static int UnitLayer = 19;
        public static int UnitLayerLayer2 = 21;
        public static int GroundLayer = 8;
        public static int ForcefieldLayer = 25;
        public static int EnvLayer = 23;
        public static int EnvTransLayer = 24;
        public static string Party1Tag = "party1";
        public static string Party2Tag = "party2";

        public static float DAMAGE_FIX = 1;
        /// <summary>
        /// Scales only the stage reward in GetStageExp.
        /// </summary>
        private static float STAGE_EXP_FIX = 1.5f;
        public static float ShowSkipableAdsP = 0;

        /// <summary>
        /// Stage 0 gives round(10*10*1.5)+30 = 180, and stage 9 gives (285+30)*3 = 945, because
        /// every stage from 9 up is tripled.
        /// </summary>
        public static int GetStageExp(int stage)
        {
            int exp = Mathf.RoundToInt((stage + 10) * 10 * STAGE_EXP_FIX) + 30;
            if (stage >= 9)
            {
              exp *= 3;
            }
            return exp;
        }
        /// <summary>
        /// The curve is quadratic: level 1 needs 1*6*10 = 60 and level 10 needs 10*15*10 = 1500.
        /// </summary>
        public static int GetLevelExp(int level)
        {
            return level * (level + 5) * 10;
        }
        /// <summary>
        /// Only levels 1 and 2 are matched; any other level, including 0 or negatives, takes the
        /// level-45 cost of 22500, and Skill5 halves the result with integer division.
        /// </summary>
        public static int GetSkillExp(int level, string skillName)
        {
            int xp = 0;
            if (level == 1)
            {
                xp = GetLevelExp(10);
            }
            else if (level == 2)
            {
                xp = GetLevelExp(30);
            }
            else
            {
                xp = GetLevelExp(45);
            }

            if (skillName == "Skill5")
            {
                xp = xp / 2;
            }
            return xp;
        }
        /// <summary>
        /// P2 is free, and any id not listed also returns 0 after logging an error, so a caller
        /// cannot tell the two cases apart by the value.
        /// </summary>
        public static int GetCharacterPrize(string prefabId)
        {

            if(prefabId == "P3")
            {
                return 280;
            }
            else if (prefabId == "P4")
            {
                return 350;
            }
            else if (prefabId == "P5")
            {
                return 300;
            }
            else if (prefabId == "P6")
            {
                return 600;
            }
			else if (prefabId == "P2")
            {
                return 0;
            }


			Debug.LogError("character is not for sale:" + prefabId);
            return 0;
        }

    }
}
