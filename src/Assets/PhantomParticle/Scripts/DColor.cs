using UnityEngine;
using System;

namespace PP
{
    // Dynamic colour: a constant, a random colour between two constants, or a gradient over time
    // (the start colour of a node, and the colour a node's original colour is multiplied by as it ages).
    [Serializable]
    public class DColor
    {
        public enum ETypes
        {
            Constant,
            RandomBetweenTwoConstants,
            Gradient
        }

        public ETypes Type = ETypes.Constant;
        public Color ConstValue = Color.white;
        public Color ConstValue2 = Color.white;
        public Gradient Gradient = new Gradient();
        public float GradientTime = -1f;//time the gradient spans, below 0: the node's life

        public DColor(Color value, float gradientTime)
        {
            ConstValue = ConstValue2 = value;
            GradientTime = gradientTime;
        }

        public Color GetValue(float t)
        {
            return GetValue(t, null);
        }

        public Color GetValue(float t, PPNode node)
        {
            if (Type == ETypes.RandomBetweenTwoConstants)
                return Color.Lerp(ConstValue, ConstValue2, UnityEngine.Random.value);
            if (Type == ETypes.Gradient)
                return Gradient.Evaluate(PPCurve.NormalizeTime(t, GradientTime, false, node));
            return ConstValue;
        }
    }
}
