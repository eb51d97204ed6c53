// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode (Unity engine math): keyframed curve, cubic Hermite segments.
using System;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    /// <summary>
    /// Unity's Keyframe also has inWeight, outWeight and weightedMode, but this stub's Keyframe has
    /// none of them, so every segment is evaluated as a plain unweighted Hermite curve.
    /// </summary>
    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    // Prefab data: { "m_Curve": [ { "time": 0, "value": 0, "inTangent": 0, "outTangent": 0 }, ... ],
    //                "m_PreInfinity": "Clamp", "m_PostInfinity": "Loop" } (wrap modes optional).
    [Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// Unlike Unity's AnimationCurve, this stub has no keys, length, AddKey, preWrapMode or
        /// postWrapMode members; keys come only from the constructor or serialized data, and wrap
        /// modes only from serialized data.
        /// </summary>
        [SerializeField] Keyframe[] m_Curve = new Keyframe[0];
        [SerializeField] WrapMode m_PreInfinity = WrapMode.Clamp;
        [SerializeField] WrapMode m_PostInfinity = WrapMode.Clamp;
        [NonSerialized] Keyframe[] sortedCurve;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { m_Curve = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone(); }

        // The key array sorted by time, in place, once per array (data loaded by reflection may come in any order).
        Keyframe[] Sorted()
        {
            if (m_Curve == null) m_Curve = new Keyframe[0];
            if (sortedCurve != m_Curve)
            {
                Array.Sort(m_Curve, (p, q) => p.time.CompareTo(q.time));
                sortedCurve = m_Curve;
            }
            return m_Curve;
        }

        public float Evaluate(float time)
        {
            Keyframe[] k = Sorted();
            if (k.Length == 0) return 0f;
            if (k.Length == 1) return k[0].value;
            float start = k[0].time, end = k[k.Length - 1].time, span = end - start;
            if (time < start) time = Wrap(time, start, span, m_PreInfinity);
            else if (time > end) time = Wrap(time, start, span, m_PostInfinity);
            if (time <= start) return k[0].value;
            if (time >= end) return k[k.Length - 1].value;
            int i = 1;
            while (k[i].time < time) i++;
            return Hermite(k[i - 1], k[i], time);
        }

        static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, span);
            if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, span);
            return Mathf.Clamp(time, start, start + span);
        }

        static float Hermite(Keyframe k0, Keyframe k1, float time)
        {
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt, s2 = s * s, s3 = s2 * s;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * k0.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * k1.value + (s3 - s2) * m1;
        }
    }
}
