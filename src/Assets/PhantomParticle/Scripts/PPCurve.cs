using UnityEngine;
using System;

namespace PP
{
    // A curve over a time span: Curve's height (kept in [0,1] or [-1,1] by LimitType) times MaxValue.
    [Serializable]
    public class PPCurve
    {
        public enum ELimitType
        {
            E01,
            EN11
        }

        public AnimationCurve Curve = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f));
        public ELimitType LimitType = ELimitType.E01;
        public float TimeLen = 1f;//time the curve spans, below 0: the node's life
        public float MaxValue = 1f;
        public bool Loop;

        public PPCurve(float timeLen, ELimitType limitType, float maxValue, bool loop)
        {
            TimeLen = timeLen;
            LimitType = limitType;
            MaxValue = maxValue;
            Loop = loop;
        }

        public float Evaluate(float t)
        {
            return Evaluate(t, null);
        }

        public float Evaluate(float t, PPNode node)
        {
            return EvaluateByT(NormalizeTime(t, TimeLen, Loop, node));
        }

        // t: 0 at the curve's start, 1 at its end
        public float EvaluateByT(float t)
        {
            float v = Curve.Evaluate(t);
            v = LimitType == ELimitType.E01 ? Mathf.Clamp01(v) : Mathf.Clamp(v, -1f, 1f);
            return v * MaxValue;
        }

        // t over a span of timeLen (below 0: the node's life; 1 without a node), repeated or clamped to [0,1]
        public static float NormalizeTime(float t, float timeLen, bool loop, PPNode node)
        {
            float len = timeLen;
            if (len < 0f)
                len = node == null ? 1f : node.Life;
            if (len <= 0f)
                return 0f;
            t /= len;
            return loop ? Mathf.Repeat(t, 1f) : Mathf.Clamp01(t);
        }
    }
}
