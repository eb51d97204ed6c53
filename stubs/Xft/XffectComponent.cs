// Stand-in for Xft.XffectComponent (Xffect, asset-store effect plugin): an effect object with no drawing. Active() shows
// it (activates its GameObject) and starts its clock; after LifeTime seconds (when > 0) it deactivates itself.
using UnityEngine;

namespace Xft
{
    public class XffectComponent : MonoBehaviour
    {
        public float LifeTime = -1f;

        bool playing;
        float elapsed;

        public void Initialize()
        {
        }

        public void Active()
        {
            gameObject.SetActive(true);
            elapsed = 0f;
            playing = true;
        }

        void Update()
        {
            if (!playing)
            {
                return;
            }
            elapsed += Time.deltaTime;
            if (LifeTime > 0f && elapsed >= LifeTime)
            {
                playing = false;
                gameObject.SetActive(false);
            }
        }
    }
}
