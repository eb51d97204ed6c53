// Stand-in for UnityEngine.Rigidbody and ForceMode (Unity engine): keeps velocity and angular velocity and applies
// the explosion impulses it is given to them; there is no simulation that moves the body.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public Vector3 angularVelocity;
        public float mass = 1f;
        public bool isKinematic;

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 from = explosionPosition - Vector3.up * upwardsModifier, dir = transform.position - from;
            float dist = dir.magnitude;
            if (isKinematic || dist > explosionRadius) return;
            float f = explosionForce * (explosionRadius > 0f ? 1f - dist / explosionRadius : 1f);
            Vector3 v = (dist > 1e-6f ? dir / dist : Vector3.up) * f;
            if (mode == ForceMode.Force || mode == ForceMode.Impulse) v /= Mathf.Max(mass, 1e-6f);
            if (mode == ForceMode.Force || mode == ForceMode.Acceleration) v *= Time.k_Fixed; // one default fixed step
            velocity += v;
        }
    }
}
