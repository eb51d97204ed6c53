using System;
using UnityEngine;

namespace PP
{
    // What a layer's nodes collide with and what a collision does to them (read by PPNode.CollisionDetection).
    [Serializable]
    public class PPCollisionData
    {
        public enum ECollisionType
        {
            Sphere,
            LayerMask,
            Plane,
            Texture,
            SkinnedMesh
        }

        public enum EBounceCount
        {
            Unlimited,
            Limited
        }

        public enum EOnCollision
        {
            Nothing,
            StopImmediately,
            Custom,
            Bounce
        }

        public bool UseCollision;
        public ECollisionType CollisionType = ECollisionType.Sphere;
        public float ParticleRadius = 0.5f;

        public Transform CollisionTarget;//Sphere: collide within ParticleRadius of it
        public LayerMask CollisionLayerMask;//LayerMask: sphere cast against these layers
        public float CollisionOffset;
        public Vector3 CollisionPlaneDir = Vector3.up;//Plane: its normal, through the layer's position
        [NonSerialized]
        public Plane CollisionPlane;

        public PPCollisionEvent CollisionEvent = new PPCollisionEvent();
        public bool StopVelocityWhenCollided;
        public int DisableModifierMask;//bits as PPTools.DisableModifierByMask reads them

        public EOnCollision OnCollision = EOnCollision.Nothing;
        public PPStopEvent CollidedStopEvent = new PPStopEvent();
        public float CollidedStopTime = 1f;

        public EBounceCount BounceCountType = EBounceCount.Unlimited;
        public int BounceCount = 1;
        public EStopType BounceStopType = EStopType.Immediately;
        public float BounceStopTime = 1f;
        public PPStopEvent BounceStopEvent = new PPStopEvent();
        public float BounceStrength = 1f;
        public float BounceResistance = 1f;
        public float BounceDecay = 1f;

        public void Initialize(Vector3 position)
        {
            CollisionPlane = new Plane(CollisionPlaneDir.normalized, position);
        }
    }
}
