/*
 * Shows a pooled unit model in 3D under a UI element: Activate spawns it and applies a soul, then
 * each Update moves it under the element's screen position and turns it toward ModelCamera.
 */
using UnityEngine;

public class UIUnitModelViewer : MonoBehaviour
{
    public Camera ModelCamera;
    public Camera UICam;
    public Transform Anchor;
    public RectTransform ModelButtons;
    
    protected Game.UnitVisual _visual;
    
    public void Activate(string prefId, string soulId)
    {
        var go = Game.ResourceCache.Pool.GetObject(prefId+"|"+prefId);
        _visual = go.GetComponent<Game.UnitVisual>();
        _visual.ApplySoul(soulId);
        _visual.transform.parent = transform;
        _visual.gameObject.SetActive(true);
        
        // Maps the UI element to screen space through UICam, then into ModelCamera's world for a
        // first anchor.
        var pos = RectTransformUtility.WorldToScreenPoint(UICam, ModelButtons.position);
        Anchor.transform.position = ModelCamera.ScreenToWorldPoint(pos);
    }
    
    void Update()
    {
        var pos = ModelButtons.transform.position;
        var screenPos = RectTransformUtility.WorldToScreenPoint(UICam, pos);

        RaycastHit hit;
        var ray = ModelCamera.ScreenPointToRay(screenPos);
        // If the ground ray misses, Anchor keeps its last position.
        if (Physics.Raycast(ray, out hit, Mathf.Infinity, (1 << Game.GameDef.GroundLayer)))
        {
            Anchor.position = new Vector3(hit.point.x, hit.point.y, 14f);
        }

        // Needs _visual from Activate, which Start calls before the first Update.
        _visual.transform.position = Anchor.position;
        _visual.transform.LookAt(ModelCamera.transform);
    }

    void Start()
    {
        Activate("P7","S2");
    }
}
