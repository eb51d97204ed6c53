/*
 * Base for per-node modifiers: it holds the shared NodeModifierData and offers two empty hooks,
 * one called on node rebirth and one per update with the frame's delta time.
 */
namespace PP
{
    using UnityEngine;

    public class NodeModifier
    {
        protected NodeModifierData _data;

        public NodeModifier(NodeModifierData data)
        {
            _data = data;
        }

        public NodeModifierData Data
        {
            get
            {
                return _data;
            }
        }

        public virtual void ModifyNode(PPNode node, float deltaTime) { }
        public virtual void OnRebirth(PPNode node) { }
    }
}
