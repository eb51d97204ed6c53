// Stand-in for NGUI's UICenterOnChild (asset-store UI plugin): Recenter() picks the active child closest to the centre
// of the view (its parent's position, or its own when it has no parent) as centeredObject; no scrolling is animated.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public GameObject centeredObject { get; private set; }

    public void Recenter()
    {
        Vector3 center = transform.parent != null ? transform.parent.position : transform.position;
        float best = float.MaxValue;
        centeredObject = null;
        for (int i = 0; i < transform.childCount; i++)
        {
            Transform t = transform.GetChild(i);
            if (!t.gameObject.activeInHierarchy)
            {
                continue;
            }
            float d = (t.position - center).sqrMagnitude;
            if (d < best)
            {
                best = d;
                centeredObject = t.gameObject;
            }
        }
    }
}
