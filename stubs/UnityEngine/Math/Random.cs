// Stand-in for UnityEngine.Random (Unity engine math): pseudo-random numbers with Unity's ranges; each run of the game
// (Engine.Reset) starts the same sequence, so a run is reproducible.
namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random(1);
        internal static void Reset() { rng = new System.Random(1); }

        // 0..1, both ends included.
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        // Integers: min included, max excluded (max <= min gives min).
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

        // Floats: min and max included.
        public static float Range(float min, float max) => min + (max - min) * value;
    }
}
