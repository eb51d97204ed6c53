/*
 * Sets up the main menu: Awake creates the resource cache before Start fills the unit grid with
 * player data.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIMainMenuManager : MonoBehaviour
{

    public UIUnitGrid UnitGrid;


    // Use this for initialization
    void Start()
    {
        UnitGrid.Activate(Game.GameManager.Instance.PlayerData);
    }

    void Awake()
    {
        Game.ResourceCache.Create();
    }
}
