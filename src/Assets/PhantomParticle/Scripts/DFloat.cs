using UnityEngine;
using System;

namespace PP
{
    // Dynamic float: a constant, a random value between two constants, or a curve over time.
    [Serializable]
    public class DFloat
    {
        public enum ETypes
        {
            Constant,
            RandomBetweenTwoConstants,
            Curve
        }

        public ETypes Type = ETypes.Constant;
        public float ConstValue;
        public float ConstValue2;//the other end for RandomBetweenTwoConstants
        public PPCurve Curve;

        // curveTime: the time the curve spans (below 0: the node's life)
        public DFloat(float value, float curveTime, PPCurve.ELimitType limitType)
        {
            ConstValue = ConstValue2 = value;
            Curve = new PPCurve(curveTime, limitType, value, false);
        }

        public float GetValue(float t)
        {
            return GetValue(t, null);
        }

        public float GetValue(float t, PPNode node)
        {
            if (Type == ETypes.RandomBetweenTwoConstants)
                return UnityEngine.Random.Range(ConstValue, ConstValue2);
            if (Type == ETypes.Curve)
                return Curve.Evaluate(t, node);
            return ConstValue;
        }

        // over the node's own age
        public float GetValue(PPNode node)
        {
            return GetValue(node.ElapsedTime, node);
        }
    }
}
