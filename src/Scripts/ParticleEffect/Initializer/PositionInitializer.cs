/*
 * The last assignment in InitNode sets Position to Vector3.zero, so every node it initializes ends
 * at the origin.
 */
using UnityEngine;

namespace PP
{
    public class PositionInitializer : NodeInitializer
    {
        public PositionInitializer(NodeInitializerData data) : base(data)
        {
        }

        public override void InitNode(PPNode node)
        {
            node.Position.x = Random.Range(-5f, 5f);
            node.Position.y = Random.Range(-5f, 5f);
            node.Position.z = Random.Range(-5f, 5f);
            node.Position = Vector3.zero;
        }
    }
}
