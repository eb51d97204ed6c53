namespace Game
{
    using UnityEngine;

    // extension methods the game calls on engine types
    public static class GameExtensions
    {
        // the first descendant with this name, searched depth first; null if there is none
        public static Transform FindDeepChild(this Transform parent, string name)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                Transform child = parent.GetChild(i);
                if (child.name == name)
                {
                    return child;
                }
                Transform result = child.FindDeepChild(name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        // sets the layer of the object and of every descendant
        public static void SetLayerRecursively(this GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++)
            {
                go.transform.GetChild(i).gameObject.SetLayerRecursively(layer);
            }
        }
    }
}
