/*
 * Spins nodes by sampling a per-node rotation rate at rebirth. Each update either sets rotation
 * from a curve or adds the rate scaled by delta time.
 */
namespace PP
{
    using UnityEngine;

    public class RotationModifier : NodeModifier
    {
        public RotationModifier(NodeModifierData data) : base(data)
        {

        }

        public override void OnRebirth(PPNode node)
        {
            node.RotationAdd = _data.RotationAdd.GetValue(node.EmitterElapsedTime);
        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            if (_data.RotationAdd.Type == DFloat.ETypes.Curve)
            {
                // A curve gives an absolute offset from the starting rotation rather than a rate.
                node.Rotation = node.OriRotation + _data.RotationAdd.GetValue(node);
            }
            else
            {
                node.Rotation += node.RotationAdd * deltaTime;
            }
        }

    }
}
