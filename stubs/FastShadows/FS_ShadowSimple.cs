// Stand-in for FS_ShadowSimple (Fast Shadows, asset-store plugin): a unit's blob shadow; only switched on and off
// (enabled), nothing is drawn.
using UnityEngine;

public class FS_ShadowSimple : MonoBehaviour
{
}
