/*
 * Shrinks a node toward zero scale by lerp factor t; t of 0.5 halves every axis on each call.
 */
using UnityEngine;

namespace PP
{
    public class PPCustomEvents : MonoBehaviour {
        public void StopType_Scale(float t, PPNode node)
        {
            // The Scale modifier is disabled first so it cannot overwrite the shrinking scale on
            // later frames.
            node.DisableModifier(NodeModifierData.EType.Scale);
            node.ScaleX = Mathf.Lerp(node.ScaleX, 0f, t);
            node.ScaleY = Mathf.Lerp(node.ScaleY, 0f, t);
            node.ScaleZ = Mathf.Lerp(node.ScaleZ, 0f, t);
        }
    }
}
