/*
 * Samples Rotation at the emitter's elapsed time into both current and original rotation.
 */
using UnityEngine;

namespace PP
{
    [System.Serializable]
    public class RotationInitializer : NodeInitializer
    {
        public RotationInitializer(NodeInitializerData data) : base(data)
        {
        }

        public override void InitNode(PPNode node)
        {
            node.OriRotation = node.Rotation = _data.Rotation.GetValue(node.EmitterElapsedTime);
        }
    }
}
