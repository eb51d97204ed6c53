/*
 * Builds a Vector3 from three DFloat axes, each a curve clamped to [-1,1] and scaled by its
 * component, and reads them together at one time.
 */
using UnityEngine;
using System;

namespace PP
{
    // Dynamic Vector3: one dynamic float per axis.
    [Serializable]
    public class DVector3
    {
        public DFloat DX;
        public DFloat DY;
        public DFloat DZ;

        public DVector3(Vector3 value, float curveTime)
        {
            DX = new DFloat(value.x, curveTime, PPCurve.ELimitType.EN11);
            DY = new DFloat(value.y, curveTime, PPCurve.ELimitType.EN11);
            DZ = new DFloat(value.z, curveTime, PPCurve.ELimitType.EN11);
        }

        public Vector3 GetValue(float t)
        {
            return GetValue(t, null);
        }

        /// <summary>
        /// With a node, an axis curve whose time is below 0 spans the node's Life; the t-only
        /// overload passes null, so such a span is 1.
        /// </summary>
        public Vector3 GetValue(float t, PPNode node)
        {
            return new Vector3(DX.GetValue(t, node), DY.GetValue(t, node), DZ.GetValue(t, node));
        }
    }
}
