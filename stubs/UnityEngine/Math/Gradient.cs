// Stand-in for UnityEngine.Gradient, GradientColorKey, GradientAlphaKey and GradientMode (Unity engine math): color keys blended over 0..1.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    // Prefab data: { "m_ColorKeys": [ { "color": [1,0,0,1], "time": 0 }, ... ], "m_AlphaKeys": [ { "alpha": 1, "time": 0 }, ... ],
    //                "m_Mode": "Blend" }. A new Gradient is white and opaque.
    [Serializable]
    public class Gradient
    {
        /// <summary>
        /// Only alphaKeys and Evaluate are public; Unity's Gradient also has colorKeys, mode and
        /// SetKeys.
        /// </summary>
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        [SerializeField] GradientMode m_Mode = GradientMode.Blend;
        [NonSerialized] GradientColorKey[] sortedColorKeys;
        [NonSerialized] GradientAlphaKey[] sortedAlphaKeys;

        public GradientAlphaKey[] alphaKeys
        {
            get
            {
                SortKeys();
                return (GradientAlphaKey[])m_AlphaKeys.Clone();
            }
            set => m_AlphaKeys = value == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])value.Clone();
        }

        public Color Evaluate(float time)
        {
            SortKeys();
            Color c = Sample(m_ColorKeys, time, k => k.time, k => k.color);
            c.a = Sample(m_AlphaKeys, time, k => k.time, k => new Color(0f, 0f, 0f, k.alpha)).a;
            return c;
        }

        // Keys sorted by time in place, once per array (data loaded by reflection may come in any order).
        void SortKeys()
        {
            if (m_ColorKeys == null) m_ColorKeys = new GradientColorKey[0];
            if (m_AlphaKeys == null) m_AlphaKeys = new GradientAlphaKey[0];
            if (sortedColorKeys != m_ColorKeys)
            {
                Array.Sort(m_ColorKeys, (p, q) => p.time.CompareTo(q.time));
                sortedColorKeys = m_ColorKeys;
            }
            if (sortedAlphaKeys != m_AlphaKeys)
            {
                Array.Sort(m_AlphaKeys, (p, q) => p.time.CompareTo(q.time));
                sortedAlphaKeys = m_AlphaKeys;
            }
        }

        // Blend: linear between the neighbouring keys; Fixed: the value of the first key at or after the time.
        Color Sample<T>(T[] keys, float t, Func<T, float> time, Func<T, Color> value)
        {
            if (keys.Length == 0) return Color.white;
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
            {
                if (t > time(keys[i])) continue;
                if (m_Mode == GradientMode.Fixed) return value(keys[i]);
                float span = time(keys[i]) - time(keys[i - 1]);
                return Color.Lerp(value(keys[i - 1]), value(keys[i]), span > 0f ? (t - time(keys[i - 1])) / span : 1f);
            }
            return value(keys[keys.Length - 1]);
        }
    }
}
