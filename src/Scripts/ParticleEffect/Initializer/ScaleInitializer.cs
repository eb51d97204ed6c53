/*
 * Samples X and Y scale at the emitter's elapsed time into current and original values; with
 * ScaleUniformly, Y copies X.
 */
using UnityEngine;

namespace PP
{
    public class ScaleInitializer : NodeInitializer
    {
        public ScaleInitializer(NodeInitializerData data) : base(data)
        {
        }

        public override void InitNode(PPNode node)
        {
            node.ScaleX = node.OriScaleX = _data.ScaleX.GetValue(node.EmitterElapsedTime);
            node.ScaleY = node.OriScaleY = _data.ScaleY.GetValue(node.EmitterElapsedTime);
            if (_data.ScaleUniformly == true) node.ScaleY = node.OriScaleY = node.OriScaleX;
        }
    }
}
