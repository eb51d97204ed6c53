// Stand-in for NGUI's UICenterOnChild (asset-store UI plugin): Recenter() would scroll the view to the child nearest its
// centre; there is no scrolling here and nothing reads the result, so it does nothing.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public void Recenter()
    {
    }
}
