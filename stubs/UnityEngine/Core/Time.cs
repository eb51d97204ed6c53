// Stand-in for UnityEngine.Time (Unity engine): frame clock advanced by Engine.Step (simulated, deterministic).
using System;

namespace UnityEngine
{
    public static class Time
    {
        internal const float k_Fixed = 0.02f;
        internal static double s_Time, s_Unscaled, s_FixedTime, s_LevelLoad;
        internal static float s_Delta, s_UnscaledDelta, s_Scale = 1f;
        internal static int s_Frame;
        internal static bool s_InFixed;

        internal static void Advance(float dt)
        {
            s_Frame++;
            s_UnscaledDelta = dt;
            s_Delta = dt * s_Scale;
            s_Time += s_Delta;
            s_Unscaled += dt;
        }
        internal static void ResetState()
        {
            s_Time = s_Unscaled = s_FixedTime = s_LevelLoad = 0;
            s_Delta = s_UnscaledDelta = 0f;
            s_Scale = 1f; s_Frame = 0; s_InFixed = false;
        }

        public static float deltaTime { get { return s_InFixed ? k_Fixed : s_Delta; } }
        public static float unscaledDeltaTime { get { return s_InFixed ? k_Fixed : s_UnscaledDelta; } }
        public static float time { get { return (float)(s_InFixed ? s_FixedTime : s_Time); } }
        /// <summary>
        /// Sum of the simulated step lengths, unaffected by timeScale; Unity reports real elapsed
        /// wall-clock time.
        /// </summary>
        public static float realtimeSinceStartup { get { return (float)s_Unscaled; } }
        public static float timeSinceLevelLoad { get { return (float)(s_Time - s_LevelLoad); } }
        public static float timeScale { get { return s_Scale; } set { s_Scale = Math.Max(0f, value); } }
    }
}
