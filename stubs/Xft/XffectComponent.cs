// Stand-in for Xft.XffectComponent (Xffect, asset-store effect plugin): an effect object with no drawing. Active() shows
// it (activates its GameObject) and starts its clock; after LifeTime seconds (when > 0) it deactivates itself.
using UnityEngine;

namespace Xft
{
    public class XffectComponent : MonoBehaviour
    {
        public float LifeTime = -1f;
        public bool Initialized { get; private set; }
        public bool IsPlaying { get; private set; }
        public float ElapsedTime { get; private set; }

        public void Initialize()
        {
            Initialized = true;
        }

        public void Active()
        {
            if (!Initialized)
            {
                Initialize();
            }
            gameObject.SetActive(true);
            Reset();
            IsPlaying = true;
        }

        public void DeActive()
        {
            IsPlaying = false;
            gameObject.SetActive(false);
        }

        public void Reset()
        {
            ElapsedTime = 0f;
        }

        void Update()
        {
            if (!IsPlaying)
            {
                return;
            }
            ElapsedTime += Time.deltaTime;
            if (LifeTime > 0f && ElapsedTime >= LifeTime)
            {
                DeActive();
            }
        }
    }
}
