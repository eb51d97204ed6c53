/*
 * Scales the node's original color each frame by the ColorAdd value sampled at the node's age, so
 * the result never builds up across frames.
 */
using UnityEngine;

namespace PP
{
    public class ColorModifier : NodeModifier
    {
        public ColorModifier(NodeModifierData data) : base(data)
        {

        }

        public override void ModifyNode(PPNode node, float deltaTime)
        {
            node.Color = node.OriColor * _data.ColorAdd.GetValue(node.ElapsedTime, node);
        }
    }
}
