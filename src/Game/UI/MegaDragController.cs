using UnityEngine;

namespace Game
{
  /// <summary>
  /// the mark of a touch held on the player; gone when the touch ends.
  /// </summary>
  public class MegaDragController : MonoBehaviour
  {
    /// <summary>
    /// Hides the mark only; no other state is kept to reset.
    /// </summary>
    public void Deactivate()
    {
      gameObject.SetActive(false);
    }
  }
}
