/*
 * Holds shared constants: version and help text strings, key names for stored configuration
 * values, and shader names under the "PP/ADV" category. The three static bool fields are mutable,
 * process-wide switches rather than constants, so any code can change them at runtime.
 */
using UnityEngine;

namespace PP
{
    public static class PPCONST
    {
        public const string SYSTEM_VERSION = "1.1.0";
        public const string WEBSITE = "http://www.calratia.com/documentation/";
        public const string FORUM = "http://forum.unity3d.com/threads/phantom-particle-an-easier-particle-system-for-unity.385990/";

        public const string CFG_AUTOUPDATE = "ppconfig_autoupdate";
        public const string CFG_SHOWSTAT = "ppconfig_showstat";
        public const string CFG_AUTORESET = "ppconfig_autoreset";
        public const string CFG_LANGUAGE = "ppconfig_language";
        public const string CFG_SHOWHELP = "ppconfig_showhelp";

        public const string SHADER_ADV_CATEGORY = "PP/ADV";
        public const string SHADER_DISSOLVE = "PP/ADV/dissolve";
        public const string SHADER_DISSOLVE_BLEND = "PP/ADV/dissolve_blend";
        public const string SHADER_MASK = "PP/ADV/mask";
        public const string SHADER_MASK_BLEND = "PP/ADV/mask_blend";
        public const string SHADER_DISPLACEMENT = "PP/ADV/displacement";
        public const string SHADER_DISPLACEMENT_BLEND = "PP/ADV/displacement_blend";
        public const string SHADER_LIGHTNING_BLEND = "PP/ADV/lightning_blend";
        public const string SHADER_FLOW = "PP/ADV/flow";
        public const string SHADER_FLOW_BLEND = "PP/ADV/flow_blend";

        /// <summary>
        /// Mutable global flags; any assignment affects every reader in the process.
        /// </summary>
        public static bool ForceUseMeshObject = false;

        public static bool DestroyEditorMesh = true;

        public static bool IsTrailVersion = false;// for trail version
    }
}
