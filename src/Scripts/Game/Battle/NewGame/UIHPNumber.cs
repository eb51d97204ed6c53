/*
 * Shows one hp change as a signed number that follows a unit's head, rises RiseHeight canvas units
 * and fades out over Life seconds, then switches itself off. Activate resets timer and colour and
 * places it at once; LateUpdate then advances timer, alpha and position each frame.
 */
using UnityEngine;
using TMPro;

namespace Game
{
    /// <summary>
    /// a number rising from a unit's head and fading out, then going back to its cache.
    /// </summary>
    public class UIHPNumber : MonoBehaviour
    {
        public RectTransform CanvasRect;
        public RectTransform MyRectTransform;
        public TextMeshProUGUI Number;

        public Color HurtColor = Color.red;
        public Color HealColor = Color.green;
        public float Life = 0.8f;
        public float RiseHeight = 60f;

        protected UnitVisual _visual;
        protected Color _color;
        protected float _elapsedTime;

        // hurt: value is hp lost ("-value"), otherwise hp gained ("+value")
        public void Activate(UnitVisual visual, int value, bool hurt)
        {
            gameObject.SetActive(true);
            _visual = visual;
            _elapsedTime = 0f;
            _color = hurt ? HurtColor : HealColor;
            Number.text = (hurt ? "-" : "+") + value.ToString();
            Number.color = _color;
            UpdatePosition();
        }

        void LateUpdate()
        {
            _elapsedTime += Time.deltaTime;
            if (_elapsedTime > Life)
            {
                gameObject.SetActive(false);
                return;
            }

            Color color = _color;
            // Alpha falls linearly from 1 to 0, so with Life 0.8 it is 0.5 at 0.4 s.
            color.a = 1f - _elapsedTime / Life;
            Number.color = color;
            UpdatePosition();
        }

        void UpdatePosition()
        {
            // The rise grows from 0 to RiseHeight as elapsed time reaches Life, added to the
            // head's current canvas spot so the number tracks a moving unit.
            MyRectTransform.anchoredPosition = UIHpbar.WorldToCanvas(CanvasRect, _visual.HeadSlot.position) + Vector2.up * (RiseHeight * _elapsedTime / Life);
        }
    }
}
