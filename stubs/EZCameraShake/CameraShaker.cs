// Stand-in for EZ Camera Shake (asset-store plugin): CameraShaker, on the camera; each frame it offsets its transform's
// localPosition by the sum of the running shakes (magnitude, roughness, fade in/out), undoing last frame's offset first,
// so other movers keep working. CameraShaker.Instance is the live shaker; when the scene has none, one is added to
// Camera.main (or to a new object) on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShaker : MonoBehaviour
    {
        static CameraShaker instance;

        readonly List<Shake> shakes = new List<Shake>();
        Vector3 appliedOffset;

        public static CameraShaker Instance
        {
            get
            {
                if (instance == null)
                {
                    Camera cam = Camera.main;
                    instance = (cam != null ? cam.gameObject : new GameObject("CameraShaker")).AddComponent<CameraShaker>();
                }
                return instance;
            }
        }

        void Awake()
        {
            instance = this;
        }

        public void ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            StartShake(magnitude, roughness, fadeInTime, fadeOutTime, fadeInTime + fadeOutTime);
        }

        // A shake of `duration` seconds in all, fading in over fadeInTime and out over its last fadeOutTime.
        public void StartShake(float magnitude, float roughness, float fadeInTime, float fadeOutTime, float duration)
        {
            shakes.Add(new Shake(magnitude, roughness, fadeInTime, fadeOutTime, duration));
        }

        void Update()
        {
            Vector3 offset = Vector3.zero;
            for (int i = shakes.Count - 1; i >= 0; i--)
            {
                if (shakes[i].elapsed >= shakes[i].duration)
                {
                    shakes.RemoveAt(i);
                    continue;
                }
                offset += shakes[i].Update(Time.deltaTime) * 0.15f;
            }
            if (offset != appliedOffset)
            {
                transform.localPosition = transform.localPosition - appliedOffset + offset;
                appliedOffset = offset;
            }
        }

        class Shake
        {
            readonly float magnitude, roughness, fadeIn, fadeOut, seed;
            public readonly float duration;
            public float elapsed;
            float tick;

            public Shake(float magnitude, float roughness, float fadeIn, float fadeOut, float duration)
            {
                this.magnitude = magnitude;
                this.roughness = roughness;
                this.fadeIn = fadeIn;
                this.fadeOut = fadeOut;
                this.duration = duration;
                seed = UnityEngine.Random.Range(-100f, 100f);
            }

            // Advances the shake and returns its position offset for this frame.
            public Vector3 Update(float deltaTime)
            {
                float fade = fadeIn > 0f ? elapsed / fadeIn : 1f;
                if (fadeOut > 0f)
                {
                    fade = Math.Min(fade, (duration - elapsed) / fadeOut);
                }
                fade = Mathf.Clamp01(fade);
                Vector3 amount = new Vector3(Noise(seed + tick), Noise(seed * 2f + tick), Noise(seed * 3f + tick)) * (magnitude * fade);
                tick += deltaTime * roughness * Math.Max(fade, 0.1f);
                elapsed += deltaTime;
                return amount;
            }

            static float Noise(float x)
            {
                return (float)(0.6 * Math.Sin(x * 1.7) + 0.4 * Math.Sin(x * 3.1 + 1.3));
            }
        }
    }
}
