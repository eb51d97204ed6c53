// Stand-in for UnityEngine.Random (Unity engine math): seeded pseudo-random numbers with Unity's ranges.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random rng = new System.Random();

        public static void InitState(int seed) { rng = new System.Random(seed); }

        // 0..1 inclusive, as Unity's.
        public static float value => (float)(rng.Next(0, 16777217) / 16777216.0);

        // Integer range: min inclusive, max exclusive (max <= min gives min).
        public static int Range(int min, int max) => max > min ? rng.Next(min, max) : min;

        // Float range: min and max inclusive.
        public static float Range(float min, float max) => min + (max - min) * value;

        public static Vector2 insideUnitCircle
        {
            get
            {
                float angle = Range(0f, 2f * Mathf.PI), radius = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(angle) * radius, Mathf.Sin(angle) * radius);
            }
        }

        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f), angle = Range(0f, 2f * Mathf.PI), r = Mathf.Sqrt(1f - z * z);
                return new Vector3(r * Mathf.Cos(angle), r * Mathf.Sin(angle), z);
            }
        }

        public static Vector3 insideUnitSphere => onUnitSphere * (float)Math.Pow(value, 1.0 / 3.0);
    }
}
