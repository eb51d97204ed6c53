using System;
using UnityEngine;

namespace Game
{
  /// <summary>
  /// the battery's bonus, offered by BattleManager when the player runs short of skills: taking it refreshes
  /// the player's skills, gives it BuffBatteryBonus and starts the battery's cool-down.
  /// </summary>
  public class UIBattleBonus : MonoBehaviour
  {
    public void Activate()
    {
      gameObject.SetActive(true);
    }

    // the bonus button
    public void OnClick()
    {
      gameObject.SetActive(false);

      TimeSpan time;
      UnitController player = GameManager.BattleMgr.Player;
      if (!GameManager.Instance.PlayerData.CheckBatteryAvailable(out time) || player == null || player.IsDead)
        return;

      player.Data.SkillMgr.RefreshSkills();
      player.Data.BuffMgr.AddBuff("BuffBatteryBonus", 1, player);
      GameManager.Instance.PlayerData.ResetBatteryTime();
    }
  }
}
