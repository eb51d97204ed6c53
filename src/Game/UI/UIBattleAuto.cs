using UnityEngine;

namespace Game
{
  /// <summary>
  /// the auto-battle switch of debug builds: in auto the player fights by its AI, in manual by touch.
  /// </summary>
  public class UIBattleAuto : MonoBehaviour
  {
    public GameObject AutoOn;
    public GameObject AutoOff;

    public void Activate()
    {
      gameObject.SetActive(true);
    }

    /// <summary>
    /// Forces manual whatever the switch currently shows.
    /// </summary>
    public void ActivateManual()
    {
      AutoOn.SetActive(false);
      AutoOff.SetActive(true);
      GameManager.BattleMgr.Player.SetMode(UnitController.EMode.Player);
    }

    // the switch: the player goes over to its AI, or back to touch
    public void OnSwitch()
    {
      // The visibility of AutoOn alone decides which way the switch flips.
      if (AutoOn.activeSelf)
      {
        ActivateManual();
        return;
      }
      AutoOn.SetActive(true);
      AutoOff.SetActive(false);
      GameManager.BattleMgr.Player.SetMode(UnitController.EMode.Auto);
    }

    public void Deactivate()
    {
      gameObject.SetActive(false);
    }
  }
}
