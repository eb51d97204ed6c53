/*
 * Adds no node behaviour; it only evaluates TimeScaleCurve at a given elapsed time to return a
 * time scale.
 */
namespace PP
{
    using UnityEngine;

    public class TimeScalar : NodeModifier
    {
        public TimeScalar(NodeModifierData data) : base(data)
        {

        }

        public float GetCurTimeScale(float elapsedTime)
        {
            return _data.TimeScaleCurve.Evaluate(elapsedTime);
        }
    }

}
