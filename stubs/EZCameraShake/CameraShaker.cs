// Stand-in for EZ Camera Shake (asset-store plugin): CameraShaker (on the camera; each frame offsets its transform's
// localPosition by the sum of the running shakes, undoing last frame's offset first, so other movers keep working) and
// CameraShakeInstance (magnitude, roughness, fade in/out). CameraShaker.Instance is the live shaker; when the scene has
// none, one is added to Camera.main (or to a new object) on first use.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public enum CameraShakeState
    {
        FadingIn,
        FadingOut,
        Sustained,
        Inactive,
    }

    public class CameraShakeInstance
    {
        public float Magnitude;
        public float Roughness;
        public Vector3 PositionInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        public Vector3 RotationInfluence = Vector3.one;

        readonly float fadeIn;
        readonly float fadeOut;
        readonly float duration;
        float elapsed;
        float tick;
        readonly float seed;

        // Shakes for `duration` seconds: fades in over fadeInTime, out over the last fadeOutTime.
        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime, float duration)
        {
            Magnitude = magnitude;
            Roughness = roughness;
            fadeIn = Math.Max(0f, fadeInTime);
            fadeOut = Math.Max(0f, fadeOutTime);
            this.duration = Math.Max(0f, duration);
            seed = UnityEngine.Random.Range(-100f, 100f);
        }

        public CameraShakeInstance(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
            : this(magnitude, roughness, fadeInTime, fadeOutTime, fadeInTime + fadeOutTime)
        {
        }

        public float NormalizedFadeTime
        {
            get
            {
                if (elapsed >= duration)
                {
                    return 0f;
                }
                float f = fadeIn > 0f ? elapsed / fadeIn : 1f;
                if (fadeOut > 0f)
                {
                    f = Math.Min(f, (duration - elapsed) / fadeOut);
                }
                return Mathf.Clamp01(f);
            }
        }

        public CameraShakeState CurrentState
        {
            get
            {
                if (elapsed >= duration)
                {
                    return CameraShakeState.Inactive;
                }
                if (elapsed < fadeIn)
                {
                    return CameraShakeState.FadingIn;
                }
                return duration - elapsed <= fadeOut ? CameraShakeState.FadingOut : CameraShakeState.Sustained;
            }
        }

        public bool IsShaking
        {
            get { return CurrentState != CameraShakeState.Inactive; }
        }

        // Advances the shake and returns its position offset for this frame (before the position influence).
        public Vector3 UpdateShake(float deltaTime)
        {
            float fade = NormalizedFadeTime;
            Vector3 amount = new Vector3(Noise(seed + tick), Noise(seed * 2f + tick), Noise(seed * 3f + tick)) * (Magnitude * fade);
            tick += deltaTime * Roughness * Math.Max(fade, 0.1f);
            elapsed += deltaTime;
            return amount;
        }

        static float Noise(float x)
        {
            return (float)(0.6 * Math.Sin(x * 1.7) + 0.4 * Math.Sin(x * 3.1 + 1.3));
        }
    }

    public class CameraShaker : MonoBehaviour
    {
        static CameraShaker instance;

        public Vector3 DefaultPosInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        public Vector3 DefaultRotInfluence = Vector3.one;

        readonly List<CameraShakeInstance> cameraShakeInstances = new List<CameraShakeInstance>();
        Vector3 appliedOffset;

        public static CameraShaker Instance
        {
            get
            {
                if (instance == null)
                {
                    Camera cam = Camera.main;
                    GameObject host = cam != null ? cam.gameObject : new GameObject("CameraShaker");
                    CameraShaker shaker = host.GetComponent<CameraShaker>();
                    instance = shaker != null ? shaker : host.AddComponent<CameraShaker>();
                }
                return instance;
            }
        }

        public List<CameraShakeInstance> ShakeInstances
        {
            get { return new List<CameraShakeInstance>(cameraShakeInstances); }
        }

        void Awake()
        {
            instance = this;
        }

        void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        public CameraShakeInstance Shake(CameraShakeInstance shake)
        {
            cameraShakeInstances.Add(shake);
            return shake;
        }

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            return Shake(new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime)
            {
                PositionInfluence = DefaultPosInfluence,
                RotationInfluence = DefaultRotInfluence,
            });
        }

        // A shake of `duration` seconds in all, fading in over fadeInTime and out over its last fadeOutTime.
        public CameraShakeInstance StartShake(float magnitude, float roughness, float fadeInTime, float fadeOutTime, float duration)
        {
            return Shake(new CameraShakeInstance(magnitude, roughness, fadeInTime, fadeOutTime, duration)
            {
                PositionInfluence = DefaultPosInfluence,
                RotationInfluence = DefaultRotInfluence,
            });
        }

        void Update()
        {
            Vector3 offset = Vector3.zero;
            for (int i = cameraShakeInstances.Count - 1; i >= 0; i--)
            {
                CameraShakeInstance s = cameraShakeInstances[i];
                if (!s.IsShaking)
                {
                    cameraShakeInstances.RemoveAt(i);
                    continue;
                }
                offset += Vector3.Scale(s.UpdateShake(Time.deltaTime), s.PositionInfluence);
            }
            if (offset != appliedOffset)
            {
                transform.localPosition = transform.localPosition - appliedOffset + offset;
                appliedOffset = offset;
            }
        }
    }
}
