/*
 * Base for per-node setup steps: holds the shared NodeInitializerData, and InitNode does nothing
 * unless overridden.
 */
using UnityEngine;

namespace PP
{
    public class NodeInitializer 
    {
        protected NodeInitializerData _data;

        public NodeInitializer(NodeInitializerData data)
        {
            _data = data;
        }

        public NodeInitializerData Data { get { return _data; } }

        public virtual void InitNode(PPNode node)
        {
        }
    }
}
