/*
 * Keeps a status widget over a unit's head. Activate stores the unit and shows the widget, and
 * each LateUpdate converts the unit's HeadSlot world position into CanvasRect's anchored
 * coordinates. Because this runs in LateUpdate, it reads the head position after that frame's
 * Update movement.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
	public class UIStatus : MonoBehaviour
    {
        public RectTransform CanvasRect;
        public RectTransform MyRectTransform;

        protected UnitController _unit;

		public void Activate(UnitController unit, bool useAnimation = false)
		{
            _unit = unit;
            this.gameObject.SetActive(true);

            if (useAnimation)
            {
                // When animation is requested, the ImageAnimation is rewound before it plays, so
                // it always starts from its first frame.
                GetComponent<ImageAnimation>().ResetToBeginning();
                GetComponent<ImageAnimation>().Play();
            }
        }

		public void Deactivate()
		{
            this.gameObject.SetActive(false);
		}

        void LateUpdate()
        {
            MyRectTransform.anchoredPosition = WorldToCanvas(_unit.Visual.HeadSlot.position + Vector3.up * 0f);
        }

        Vector2 WorldToCanvas(Vector3 world_position, Camera camera = null)
        {
            if (camera == null)
            {
                camera = Camera.main;
            }

            Vector3 viewportPosition = camera.WorldToViewportPoint(world_position);
            // Viewport 0..1 is mapped to minus half through plus half of the canvas size, measured
            // from the canvas centre. For example, viewport x 0.75 on a 1000-wide canvas gives 750
            // - 500 = 250.
            return new Vector2((viewportPosition.x * CanvasRect.sizeDelta.x) - (CanvasRect.sizeDelta.x * 0.5f),
                               (viewportPosition.y * CanvasRect.sizeDelta.y) - (CanvasRect.sizeDelta.y * 0.5f));
        }
    }
}
