/*
 * A modifier whose ModifyNode leaves the node unchanged.
 */
using UnityEngine;

namespace PP
{
    public class CustomModifier : NodeModifier
    {
        public CustomModifier(NodeModifierData data) : base(data)
        {
           
        }
        
        public override void ModifyNode(PPNode node, float deltaTime)
        {
            
        }
    }
}
