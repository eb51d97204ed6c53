// Stand-in for CameraFilterPack_TV_BrokenGlass (Camera Filter Pack, asset-store image effect): the broken-glass overlay's
// settings on the camera; nothing is drawn.
using UnityEngine;

public class CameraFilterPack_TV_BrokenGlass : MonoBehaviour
{
    [Range(0f, 128f)] public float Broken_Small = 0f;
    [Range(0f, 128f)] public float Broken_Medium = 0f;
    [Range(0f, 128f)] public float Broken_High = 0f;
    [Range(0f, 128f)] public float Broken_Big = 1f;
    [Range(0f, 0.004f)] public float LightReflect = 0.002f;
}
