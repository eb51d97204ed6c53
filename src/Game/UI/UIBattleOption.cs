using UnityEngine;
using TMPro;

namespace Game
{
  /// <summary>
  /// the battle's top bar: the wave being fought out of the stage's waves.
  /// </summary>
  public class UIBattleOption : MonoBehaviour
  {
    public TextMeshProUGUI Wave;

    /// <summary>
    /// Shows "wave/max"; for example, 3 and 10 give "3/10".
    /// </summary>
    public void SetWave(int wave, int max)
    {
      Wave.text = wave.ToString() + "/" + max.ToString();
    }
  }
}
