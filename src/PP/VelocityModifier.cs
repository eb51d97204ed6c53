/*
 * Gives each node a starting velocity sampled at the emitter's elapsed time on rebirth. On each
 * update, any axis driven by a curve is overwritten with the curve's value, and the other axes
 * keep what other code has added.
 */
namespace PP
{
    using UnityEngine;

    public class VelocityModifier : NodeModifier
    {
        public VelocityModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            node.Velocity = _data.Velocity.GetValue(node.EmitterElapsedTime, node);
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            if (_data.Velocity.DX.Type == DFloat.ETypes.Curve)
            {
                // This replaces the axis value rather than adding to it.
                node.Velocity.x = _data.Velocity.DX.GetValue(node);
            }

            if (_data.Velocity.DY.Type == DFloat.ETypes.Curve)
            {
                node.Velocity.y = _data.Velocity.DY.GetValue(node);
            }

            if (_data.Velocity.DZ.Type == DFloat.ETypes.Curve)
            {
                node.Velocity.z = _data.Velocity.DZ.GetValue(node);
            }

        }
    }
}
