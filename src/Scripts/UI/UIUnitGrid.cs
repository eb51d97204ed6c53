/*
 * Fills a grid with one UIUnitItem per unit in the given PlayerData by cloning a template object,
 * and toggles an item's clicked state when it is pressed.
 */
using Game;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIUnitGrid : MonoBehaviour
{
    public GameObject ItemPrefab;
    public GridLayoutGroup Grid;

    protected PlayerData _pdata;

    public void Activate(PlayerData pdata)
    {
        _pdata = pdata;
        // The template is deactivated so that it stays hidden; each clone is reactivated after it
        // is set up.
        ItemPrefab.SetActive(false);
        for (int i = 0; i < pdata.Units.Count; i++)
        {
            var unit = pdata.Units[i];
            var instance = GameObject.Instantiate(ItemPrefab);
            // SetParent keeps world position by default, so the template's local scale and
            // rotation are copied onto the clone afterwards.
            instance.transform.SetParent(Grid.transform);
            instance.transform.localScale = ItemPrefab.transform.localScale;
            instance.transform.localRotation = ItemPrefab.transform.localRotation;
            instance.SetActive(true);
            instance.GetComponent<UIUnitItem>().Activate(unit);
        }
    }

    public void OnUnitItemClicked()
    {
        // Reads the pressed item from the EventSystem's selected object and flips its clicked
        // flag, which shows or hides its info button.
        var item = EventSystem.current.currentSelectedGameObject.GetComponent<UIUnitItem>();
        item.SetClicked(!(item.Clicked));
    }
}
