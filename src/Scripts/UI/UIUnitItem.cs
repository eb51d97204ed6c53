/*
 * Shows one unit card. It loads the unit's portrait from Resources, falling back to "Portraits/P1"
 * when the texture is missing, and uses SetClicked to show or hide an info button, with the flag
 * exposed through Clicked.
 */
using Game;
using UnityEngine;
using UnityEngine.UI;


public class UIUnitItem : MonoBehaviour
{
    public GameObject InfoBtn;
    public RawImage Portrait;
    protected bool _clicked;
    public bool Clicked { get { return _clicked; } }

    protected int _oriSiblingIndex;
    protected UnitData _data;

    /// <summary>
    /// Every card starts unclicked, with its info button hidden.
    /// </summary>
    private void Start()
    {
        SetClicked(false);
        _oriSiblingIndex = InfoBtn.transform.GetSiblingIndex();
    }

    public void Activate(UnitData data)
    {
        _data = data;
      
        var texture = Resources.Load("Portraits/" + data.PrefId) as Texture;

        // A missing portrait is logged and replaced by the P1 portrait, so the card never shows an
        // empty texture.
        if(texture == null)
        {
            Debug.LogError("no portraits texture found!" + data.PrefId);
            texture = Resources.Load("Portraits/P1") as Texture;
        }
     
        Portrait.texture = texture;
    }

    /// <summary>
    /// Keeps the info button's visibility and the Clicked flag in step.
    /// </summary>
    public void SetClicked(bool flag)
    {
        InfoBtn.SetActive(flag);
        _clicked = flag;
    }
}
