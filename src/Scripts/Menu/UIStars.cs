/*
 * Shows up to three rebirth stars. Every star is darkened first, then the first Reborn stars,
 * capped at three, are turned white. Example: Reborn 5 lights all three, and Reborn 0 leaves all
 * dark. Stars needs at least three entries.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIStars : MonoBehaviour
    {
        public Color DarkColor;
        public Image[] Stars;
        public void Refresh(UnitData unit)
        {
            for (int t = 0; t < 3; ++t)
            {
                Stars[t].color = DarkColor;
            }
            for (int t = 0; t < unit.Reborn; ++t)
            {
                if( t < 3 )
                {
                    Stars[t].color = UnityEngine.Color.white;
                }
            }
        }
    }
}
