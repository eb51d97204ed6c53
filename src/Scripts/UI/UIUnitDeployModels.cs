/*
 * Places a 3D model for each unit in the world beside a UI card area, in a row that grows left or
 * right. On Start it activates with the player's units and the anchor set on the component.
 * Activate stores the list and anchor, then loads the models. The row's origin comes from
 * projecting the cards rect onto the ground through the model camera.
 */
using System.Collections.Generic;
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIUnitDeployModels : MonoBehaviour
{
    public enum EAnchor
    {
        Left,
        Right
    }

    public const float SPACE = 6;
    public const float CENTER_OFFSET = 5;
    public Camera ModelCamera;
    public Camera UICam;
    public RectTransform CardsRect;

    protected List<UnitData> _units;

    protected List<UnitVisual> _models = new List<UnitVisual>();

    public EAnchor _anchor;

    private void Start()
    {
        Activate(GameManager.Instance.PlayerData.Units, _anchor);
    }

    private void Update()
    {
    }
    /// <summary>
    /// Converts the rect's world position to a screen point with the UI camera. It then casts a ray
    /// from the model camera that hits only the ground layer. On a miss it logs an error and
    /// returns the world origin.
    /// </summary>
    private Vector3 AdjustPosition(RectTransform rect)
    {
        var newpos = rect.position;
        var screen_rel_pos = RectTransformUtility.WorldToScreenPoint(UICam, newpos);
        RaycastHit hit;
        var ray = ModelCamera.ScreenPointToRay(screen_rel_pos);
        if(Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << GameDef.GroundLayer ) == true)
        {
            return hit.point;
        }
        Debug.LogError("can't get screen pos");
        return Vector3.zero;
    }

    private void LoadModels()
    {
        for (int i = 0; i < _units.Count; i++)
        {
            var model = ResourceCache.Pool.GetObject(_units[i].PrefId + "|" +
                _units[i].PrefId, true).GetComponent<UnitVisual>();

            model.ApplySoul(_units[i].SoulId);
            model.gameObject.SetActive(true);

            var newpos = AdjustPosition(CardsRect);
            // The component moves to the ground hit with z forced to 0. Each model is then offset
            // from this point.
            transform.position = new Vector3(newpos.x, newpos.y, 0);
            if(_anchor == EAnchor.Left)
            {
                // For example, with i = 2 the x offset is -2*6-5 = -17, so the row starts 5 units
                // off center and steps 6 units per unit.
                model.transform.position = transform.position + new Vector3(-i * SPACE - CENTER_OFFSET, -10, 30);
            }
            else
            {
                model.transform.position = transform.position + new Vector3(i * SPACE + CENTER_OFFSET, -10, 30);
            }
            // Every model is turned to face negative z.
            model.transform.rotation = Quaternion.LookRotation(-Vector3.forward);
        }
    }

    /// <summary>
    /// Both fields are set before loading because LoadModels reads them.
    /// </summary>
    public void Activate(List<UnitData> units, EAnchor anchor)
    {
        _anchor = anchor;
        _units = units;
        LoadModels();
    }
}
