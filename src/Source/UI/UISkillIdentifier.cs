/*
 * Shows a skill's area marker on the ground, either as a ring (ActivateCircle) or as a rectangle
 * (ActivateRect). The inner image fills from 0 to 1 over timeLen seconds. Update keeps the marker
 * at _wpos at height 0. It hides the marker when the fill passes 1 or BattleInputManager reports
 * that the current touch has ended.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    public class UISkillIdentifier : MonoBehaviour
    {
        public Image RingInner;
        public Image RingOutter;
        public Image RectInner;
        public Image RectOutter;

        protected float mTimeLen = 0f;
        protected float mElapsedTime = 0f;
        protected Vector3 _wpos;

        public void ActivateCircle(float timeLen, Vector3 wpos, float radius)
        {
            gameObject.SetActive(true);

            RingInner.gameObject.SetActive(true);
            RingOutter.gameObject.SetActive(true);
            RectInner.gameObject.SetActive(false);
            RectOutter.gameObject.SetActive(false);

            mTimeLen = timeLen;
            mElapsedTime = 0f;
            _wpos = wpos;

            RingInner.fillAmount = 0f;
            RingOutter.fillAmount = 1f;

            // The outer ring is one unit wider in diameter than the inner; for example, radius 3
            // gives sizes 6 and 7.
            RingInner.rectTransform.sizeDelta = new Vector2(radius * 2f, radius * 2f);
            RingOutter.rectTransform.sizeDelta = new Vector2(radius * 2f + 1f, radius * 2f + 1f);
        }

        public void ActivateRect(float timeLen, Vector3 wpos, float width, float height, UnitController unit)
        {
            gameObject.SetActive(true);

            RingInner.gameObject.SetActive(false);
            RingOutter.gameObject.SetActive(false);
            RectInner.gameObject.SetActive(true);
            RectOutter.gameObject.SetActive(true);

            mTimeLen = timeLen;
            mElapsedTime = 0f;
            // The rectangle is anchored at the unit's position; wpos only sets the direction it
            // faces.
            _wpos = unit.transform.position;

            RectInner.fillAmount = 0f;
            RectOutter.fillAmount = 1f;

            Vector3 v = wpos - unit.transform.position;
            v.y = 0;
            // The marker's forward axis points opposite to the flattened unit-to-wpos direction.
            transform.rotation = Quaternion.LookRotation(-v);

            RectInner.rectTransform.sizeDelta = new Vector2(width, height);
            RectOutter.rectTransform.sizeDelta = new Vector2(width, height);
        }

        public void Deactivate()
        {
            gameObject.SetActive(false);
        }

        void Update()
        {
            transform.position = new Vector3(_wpos.x, 0f, _wpos.z);

            mElapsedTime += Time.deltaTime;

            // With timeLen 2 and 0.5 s elapsed, the fill is 0.25. Both inner images get the ratio,
            // including the hidden one. A timeLen of 0 makes the ratio infinite, so the marker
            // hides on its first Update.
            var ratio = mElapsedTime / mTimeLen;

            RingInner.fillAmount = ratio;
            RectInner.fillAmount = ratio;

            // Releasing the touch before timeLen ends closes the marker early.
            if (ratio > 1f || BattleInputManager.CurTouch().TouchPhase == ETouchPhase.Ended)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
