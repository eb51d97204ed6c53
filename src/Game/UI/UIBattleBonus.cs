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
      // The panel hides first. With the player missing or dead, a tap just closes it and gives no
      // bonus.
      gameObject.SetActive(false);

      UnitController player = GameManager.BattleMgr.Player;
      if (player == null || player.IsDead)
        return;

      player.Data.SkillMgr.RefreshSkills();
      player.Data.BuffMgr.AddBuff("BuffBatteryBonus", 1, player);
      GameManager.Instance.PlayerData.ResetBatteryTime();
    }
  }
}
