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

    public void ActivateManual()
    {
      SetAuto(false);
    }

    public void Deactivate()
    {
      gameObject.SetActive(false);
    }

    // the switch
    public void OnClick()
    {
      SetAuto(GameManager.BattleMgr.Player.Mode != UnitController.EMode.Auto);
    }

    private void SetAuto(bool auto)
    {
      AutoOn.SetActive(auto);
      AutoOff.SetActive(!auto);
      GameManager.BattleMgr.Player.SetMode(auto ? UnitController.EMode.Auto : UnitController.EMode.Player);
    }
  }
}
