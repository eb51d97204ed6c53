/*
 * Grows node scale on two axes. At rebirth a per-node rate is sampled for each axis. Each update
 * then either sets scale to the original scale times a curve value or adds rate times delta time.
 * With ScaleUniformly on, Y copies everything from X, including its type, its value and its rate.
 */
using UnityEngine;

namespace PP
{
    public class ScaleModifier : NodeModifier
    {
        public ScaleModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            // Curves are sampled per node, while other types are sampled at the emitter's elapsed
            // time.
            if (_data.ScaleXAdd.Type == DFloat.ETypes.Curve)
            {
                node.ScaleAddX = _data.ScaleXAdd.GetValue(node);
            }
            else
            {
                node.ScaleAddX = _data.ScaleXAdd.GetValue(node.EmitterElapsedTime);
            }

            if (_data.ScaleYAdd.Type == DFloat.ETypes.Curve)
            {
                node.ScaleAddY = _data.ScaleYAdd.GetValue(node);
            }
            else
            {
                node.ScaleAddY = _data.ScaleYAdd.GetValue(node.EmitterElapsedTime);
            }

            if (_data.ScaleUniformly)
            {
                // In uniform mode the Y rate is replaced by the X rate, so both axes grow
                // together.
                node.ScaleAddY = node.ScaleAddX;
            }

        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            float xValue = _data.ScaleXAdd.GetValue(node);
            float yValue = _data.ScaleYAdd.GetValue(node);
            if (_data.ScaleUniformly)
            {
                yValue = xValue;
            }

            if (_data.ScaleXAdd.Type == DFloat.ETypes.Curve)
            {
                // The curve acts as a multiplier: an original scale of 2 with a curve value of 1.5
                // gives 3.
                node.ScaleX = node.OriScaleX * xValue;
            }
            else
            {
                // A constant acts as a rate: 0.5 with a delta of 0.1 adds 0.05 this frame.
                node.ScaleX += node.ScaleAddX * deltaTime;
            }

            if (_data.ScaleUniformly)
            {
                // Uniform mode follows ScaleXAdd's type and value and ignores ScaleYAdd entirely.
                if (_data.ScaleXAdd.Type == DFloat.ETypes.Curve)
                {
                    node.ScaleY = node.OriScaleY * xValue;
                }
                else
                {
                    node.ScaleY += node.ScaleAddX * deltaTime;
                }
            }
            else
            {
                if (_data.ScaleYAdd.Type == DFloat.ETypes.Curve)
                {
                    node.ScaleY = node.OriScaleY * yValue;
                }
                else
                {
                    node.ScaleY += node.ScaleAddY * deltaTime;
                }
            }


        }
    }

}
