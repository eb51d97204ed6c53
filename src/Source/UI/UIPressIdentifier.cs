/*
 * Grows a press indicator while a press is held. The caller invokes OnPress each frame with the
 * hold duration and screen position. The scale lerps from zero to EndScale over that duration, and
 * the object hides after 1.4 times the duration or when OnEnd resets it.
 */
using UnityEngine;

namespace Game
{
    public class UIPressIdentifier : MonoBehaviour
    {
        protected float _elapsedTime = 0f;

        public float EndScale = 4f;

        void Start()
        {
            _elapsedTime = 0f;
        }

        public void OnPress(float duration, Vector3 screenPos)
        {
            gameObject.SetActive(true);

            // The timer advances by one frame's deltaTime per call, so it expects one call per
            // frame. With duration 1, EndScale 4 and 0.7 s held, the scale is 2.8. Between p 1.0
            // and 1.4 the last scale and position are kept.
            _elapsedTime += Time.deltaTime;

            float p = _elapsedTime / duration;
            if(p > 1f)
            {
                if(p > 1.4f)
                {
                    gameObject.SetActive(false);
                }
                return;
            }

            transform.localScale = Vector3.Lerp(Vector3.zero, Vector3.one * EndScale, p);
            transform.position = screenPos;
        }

        public void OnEnd()
        {
            gameObject.SetActive(false);
            _elapsedTime = 0f;
        }
    }
}
