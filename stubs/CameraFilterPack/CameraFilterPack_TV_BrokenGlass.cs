// Stand-in for CameraFilterPack_TV_BrokenGlass (Camera Filter Pack, asset-store image effect): the broken-glass overlay's
// settings on the camera; nothing is drawn.
using UnityEngine;

public class CameraFilterPack_TV_BrokenGlass : MonoBehaviour
{
    public float Broken_Small;
    public float Broken_Medium;
    public float Broken_Big = 1f;
}
