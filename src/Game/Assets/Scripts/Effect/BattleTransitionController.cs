/*
 * Plays a transition effect that appears a set distance in front of a camera and then slides
 * toward a point CameraOffset ahead of that camera over MoveDuration seconds. Activate must run
 * first: it places the effect, stores the start point and arms the per-frame movement in Update.
 */
using UnityEngine;

namespace Game
{
    public class BattleTransitionController : SkillObj
    {
        public float CameraOffset = 2f;
        public Camera TargetCamera;
        public float OriDist;
        public float MoveDuration;
        public PP.PhantomParticle Effect;
        protected bool _isActivated = false;
        protected float _elapsedTime;
        protected Vector3 _oriPos;

        public override void OnPreInit()
        {
            Effect.Initialize(false);
        }

        public override void OnPreview()
        {
            Effect.Reset();
        }

        public void Activate(Camera targetCamera)
        {
            gameObject.SetActive(true);
            TargetCamera = targetCamera;
            // The effect starts OriDist units along the camera's forward direction; with OriDist
            // 10 and CameraOffset 2 it closes 8 units toward a camera that stays still.
            Effect.transform.position = TargetCamera.transform.position + TargetCamera.transform.forward * OriDist;
            Effect.transform.rotation = Quaternion.LookRotation(TargetCamera.transform.forward);
            _oriPos = Effect.transform.position;
            Effect.Reset();
            _isActivated = true;
            _elapsedTime = 0f;
        }

        void Update()
        {
            if (_isActivated)
            {
                _elapsedTime += Time.deltaTime;
                float t = _elapsedTime / MoveDuration;
                // The target is recomputed each frame, so the effect keeps tracking a moving
                // camera while the start point stays fixed.
                Vector3 targetPos = TargetCamera.transform.position + TargetCamera.transform.forward * CameraOffset;
                Effect.transform.position = Vector3.Lerp(_oriPos, targetPos, t);
                // Vector3.Lerp clamps t to 1, so the final frame lands exactly on the target
                // before movement stops.
                if (t >= 1f)
                    _isActivated = false;
            }
        }
    }
}
