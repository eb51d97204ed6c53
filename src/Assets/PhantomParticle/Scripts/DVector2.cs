/*
 * Builds a Vector2 from two DFloat axes, each made as a curve clamped to [-1,1] and scaled by that
 * axis's value, so both axes are read at one t.
 */
using UnityEngine;
using System;

namespace PP
{
    // Dynamic Vector2: one dynamic float per axis.
    [Serializable]
    public class DVector2
    {
        public DFloat DX;
        public DFloat DY;

        public DVector2(Vector2 value, float curveTime)
        {
            DX = new DFloat(value.x, curveTime, PPCurve.ELimitType.EN11);
            DY = new DFloat(value.y, curveTime, PPCurve.ELimitType.EN11);
        }

        public Vector2 GetValue(float t)
        {
            return new Vector2(DX.GetValue(t), DY.GetValue(t));
        }
    }
}
