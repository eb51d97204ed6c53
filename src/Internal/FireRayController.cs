/*
 * Rotates a ray effect around its Y axis every frame and stretches it to the first thing it hits.
 * Each Update first advances the yaw, then raycasts along the ray's new forward direction, capped
 * at MaxLength. The hit distance becomes the ScaleY of every active node in the ray's Rope layers,
 * and the end-point effect is moved to just short of that distance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PP
{
    public class FireRayController : MonoBehaviour
    {
        public PhantomParticle FireRayLine;
        public PhantomParticle FireRayEndPoint;
        public float RotateSpeed = 50f;
        public float MaxLength = 20f;
        /// <summary>
        /// Accumulated yaw in degrees, seeded in Start from the ray's current world yaw and then
        /// written back as a local rotation.
        /// </summary>
        protected float _curRot = 0f;

        void Start()
        {
            _curRot = FireRayLine.transform.eulerAngles.y;
        }

        void UpdateRotation()
        {
            // RotateSpeed is in degrees per second, so 50 at 60 frames per second adds about 0.83
            // degrees per frame.
            _curRot += RotateSpeed * Time.deltaTime;
            FireRayLine.transform.localRotation = Quaternion.Euler(0f, _curRot, 0f);
        }

        void UpdateLength()
        {
            Vector3 fwd = FireRayLine.transform.TransformDirection(Vector3.forward);

            float dist = MaxLength;

            RaycastHit hit;
            // With no hit within MaxLength, dist stays at MaxLength and the ray draws at full
            // length.
            if (Physics.Raycast(FireRayLine.transform.position, fwd, out hit, MaxLength))
            {
                dist = (hit.point - FireRayLine.transform.position).magnitude;
            }

            SetFireLength(dist);

            // The end point sits 0.4 units short of the hit point, then turns to face the ray's
            // origin.
            FireRayEndPoint.transform.position = FireRayLine.transform.position + FireRayLine.transform.forward * (dist - 0.4f);
            FireRayEndPoint.transform.LookAt(FireRayLine.transform);
        }

        /// <summary>
        /// Only layers rendered as Rope are stretched, and only their currently active nodes, so
        /// nodes spawned later keep their own ScaleY until the next frame.
        /// </summary>
        void SetFireLength(float len)
        {
            List<PPLayer> layers = FireRayLine.Layers;
            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i].RendererData.Type == PPRendererData.EType.Rope)
                {
                    PPEmitter emitter = layers[i].Emitter;
                    for (int j = 0; j < emitter.ActiveNodes.Count; j++)
                    {
                        PPNode n = emitter.ActiveNodes[j];
                        n.ScaleY = len;
                    }
                }
            }
        }

        void Update()
        {
            // Rotation runs first so the raycast uses this frame's direction.
            UpdateRotation();
            UpdateLength();
        }
    }
}
