/*
 * Holds an inspector-assigned array of unit item views and has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIUnitDeployCards : MonoBehaviour
{
    public UIUnitItem[] Items;
}
