/*
 * Holds a UIUnitGrid reference and exposes an empty Activate method.
 */
using UnityEngine;

public class UIUnitView : MonoBehaviour
{
    public UIUnitGrid UnitGrid;

    public void Activate()
    {
    }
}
