/*
 * Shows a unit's portrait loaded from "Portraits/" plus the id. When animation is on, it flips the
 * card and then plays the shine effect in the flip's completion callback. The id "PU" never
 * animates.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UIUnitCard : MonoBehaviour
    {
        public UIFlipCard Flip;
        public UIShineBright Shine;
        public RawImage Image;

        public void Activate(string id, bool useAnim = true)
        {
            this.gameObject.SetActive(true);
            // A missing portrait gives a null texture. It is assigned without a check.
            UnityEngine.Object t = Resources.Load("Portraits/" + id);
            Image.texture = t as Texture;
            if (useAnim && id != "PU")
            {
                this.Flip.Activate(() =>
                {
                    this.Shine.DoBrightShine();
                });
            }
        }
    }
}
