// Stand-in for GlitchImageEffect (a glitch image-effect script from the asset store, on the battle camera): held by a
// field only; nothing is drawn.
using UnityEngine;

public class GlitchImageEffect : MonoBehaviour
{
}
