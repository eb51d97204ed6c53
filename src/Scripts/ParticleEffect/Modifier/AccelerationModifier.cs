/*
 * Changes a node's speed along its current direction of travel. The value is either sampled per
 * node at rebirth or re-evaluated each frame when it is a curve.
 */
using UnityEngine;

namespace PP
{
    public class AccelerationModifier : NodeModifier
    {
        public AccelerationModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            node.Acceleration = _data.Acceleration.GetValue(node.EmitterElapsedTime, node);
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            // A node with zero velocity stays still, since its normalized velocity is zero.
            var acceleration = _data.Acceleration.Type == DFloat.ETypes.Curve ? _data.Acceleration.GetValue(node) : node.Acceleration;
            node.Velocity += node.Velocity.normalized * acceleration * deltaTime;
        }
    }
}
