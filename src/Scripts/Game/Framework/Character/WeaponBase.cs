using UnityEngine;

namespace Game
{
    /// <summary>
    /// a weapon a unit only shows while it uses it (skills, victory, menus): Model is the weapon itself,
    /// Effect the glow around it.
    /// </summary>
    public class WeaponBase : MonoBehaviour
    {
        public GameObject Model;
        public GameObject Effect;

        // the weapon copied onto a unit starts put away
        public void Initialize()
        {
            ShowWeapon(false);
        }

        public void ShowWeapon(bool flag)
        {
            Model.SetActive(flag);
            Effect.SetActive(flag);
        }

        public void HideEffect()
        {
            Effect.SetActive(false);
        }
    }
}
