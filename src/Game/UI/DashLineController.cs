using UnityEngine;
using UnityEngine.UI;

namespace Game
{
  /// <summary>
  /// the line on the ground from the player to where it was sent (or the enemy it chases), until it gets there.
  /// Line lies flat one unit long along the controller's forward; Failed marks a dash that couldn't be done.
  /// </summary>
  public class DashLineController : MonoBehaviour
  {
    public Image Line;
    public GameObject Failed;
    public float ArriveDistance = 1.5f;
    public float FailedTime = 0.5f;

    protected UnitController _unit;
    protected UnitController _target;
    protected Vector3 _goal;
    protected bool _failed;
    protected float _elapsedTime;

    public void Activate(UnitController unit, Vector3 pos, Color color, UnitController target = null, bool failed = false)
    {
      gameObject.SetActive(true);
      _unit = unit;
      _goal = pos;
      _target = target;
      _failed = failed;
      _elapsedTime = 0f;
      Line.color = color;
      Failed.SetActive(failed);
      // A unit already within arrive range never shows the line.
      if (!Stretch())
      {
        Deactivate();
      }
    }

    public void Deactivate()
    {
      gameObject.SetActive(false);
      _unit = null;
      _target = null;
    }

    private void Update()
    {
      _elapsedTime += Time.deltaTime;
      // The line hides when the unit or target dies, when a failed dash has been shown for
      // FailedTime, or on arrival.
      if (_unit.IsDead || (_target != null && _target.IsDead) ||
          (_failed && _elapsedTime > FailedTime) || !Stretch())
      {
        Deactivate();
      }
    }

    // lays the line from the unit to its goal; false once the unit is there (within its attack radius of a target)
    private bool Stretch()
    {
      Vector3 start = _unit.transform.position;
      Vector3 end = _target != null ? _target.transform.position : _goal;
      // Both ends are pinned at y 0.1 so the line lies flat just above the ground and height never
      // adds to its length.
      start.y = 0.1f;
      end.y = 0.1f;
      Vector3 diff = end - start;
      // A chase ends within the unit's attack radius; a point goal ends within ArriveDistance.
      float arrive = _target != null ? _unit.Visual.AtkRadius : ArriveDistance;
      if (diff.magnitude <= arrive)
      {
        return false;
      }

      // The line is centred between the ends and stretched along z to their distance. Ends 10
      // units apart give a z scale of 10 at the midpoint.
      transform.position = (start + end) * 0.5f;
      transform.rotation = Quaternion.LookRotation(diff);
      transform.localScale = new Vector3(1f, 1f, diff.magnitude);
      return true;
    }
  }
}
