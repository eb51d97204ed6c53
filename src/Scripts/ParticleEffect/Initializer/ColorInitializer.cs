/*
 * Samples StartColor at the emitter's elapsed time and stores it as both the current and the
 * original color, which later modifiers scale from.
 */
using UnityEngine;

namespace PP
{
    [System.Serializable]
    public class ColorInitializer : NodeInitializer
    {
        public ColorInitializer(NodeInitializerData data) : base(data)
        {
        }

        public override void InitNode(PPNode node)
        {
            node.OriColor = node.Color = _data.StartColor.GetValue(node.EmitterElapsedTime);
        }
    }
}
