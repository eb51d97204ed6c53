// Stand-in for UnityEngine.Collider, BoxCollider, SphereCollider and CapsuleCollider (Unity engine): each gives its
// shape in world space from its transform (position, rotation, scale) and answers exact ray / swept-sphere tests,
// which Physics uses. There is no collision response.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Collider, this one has no attachedRigidbody, ClosestPoint or public Raycast,
    /// and enabled is a plain field rather than a property.
    /// </summary>
    public abstract class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;


        public abstract Bounds bounds { get; }

        // Sweeps a sphere of radius r (0: a ray) from o along the unit direction d. Starting inside (or overlapping)
        // the shape is no hit, as in Unity. t is the distance travelled, point the contact on the collider's surface.
        internal abstract bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal);

        internal static float MaxAbs(float a, float b) { return Mathf.Max(Mathf.Abs(a), Mathf.Abs(b)); }

        internal static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float R, out float t)
        {
            t = 0f;
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = Vector3.Dot(m, m) - R * R;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (b > 0f || disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            return t >= 0f;
        }

        internal static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 p0, Vector3 p1, float R, out float t, out Vector3 normal)
        {
            t = 0f; normal = Vector3.up;
            if ((o - ClosestOnSegment(o, p0, p1)).sqrMagnitude <= R * R) return false;
            Vector3 ba = p1 - p0, oa = o - p0;
            float baba = Vector3.Dot(ba, ba), found = float.PositiveInfinity;
            if (baba > 1e-12f)
            {
                float bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
                float a = baba - bard * bard, b = baba * Vector3.Dot(d, oa) - baoa * bard;
                float c = baba * Vector3.Dot(oa, oa) - baoa * baoa - R * R * baba, h = b * b - a * c;
                if (a > 1e-12f && h >= 0f)
                {
                    float tc = (-b - Mathf.Sqrt(h)) / a, y = baoa + tc * bard;
                    if (tc >= 0f && y > 0f && y < baba) found = tc;
                }
            }
            float ts;
            if (RaySphere(o, d, p0, R, out ts) && ts < found) found = ts;
            if (RaySphere(o, d, p1, R, out ts) && ts < found) found = ts;
            if (float.IsPositiveInfinity(found)) return false;
            t = found;
            Vector3 p = o + d * t;
            normal = (p - ClosestOnSegment(p, p0, p1)).normalized;
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // World box: centre, unit axes and half extents.
        void World(out Vector3 c, Vector3[] u, float[] h)
        {
            c = transform.TransformPoint(center);
            Vector3[] e = { Vector3.right, Vector3.up, Vector3.forward };
            float[] s = { size.x, size.y, size.z };
            for (int i = 0; i < 3; i++)
            {
                Vector3 v = transform.TransformVector(e[i] * (s[i] * 0.5f));
                h[i] = v.magnitude;
                u[i] = h[i] > 1e-12f ? v / h[i] : transform.TransformDirection(e[i]);
            }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 c; Vector3[] u = new Vector3[3]; float[] h = new float[3];
                World(out c, u, h);
                Vector3 ext = Vector3.zero;
                for (int i = 0; i < 3; i++) ext += new Vector3(Mathf.Abs(u[i].x), Mathf.Abs(u[i].y), Mathf.Abs(u[i].z)) * h[i];
                return new Bounds(c, ext * 2f);
            }
        }

        static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3[] u, float[] h, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            t = 0f; normal = Vector3.up;
            for (int i = 0; i < 3; i++)
            {
                float e = Vector3.Dot(u[i], c - o), f = Vector3.Dot(u[i], d);
                if (Mathf.Abs(f) > 1e-9f)
                {
                    float t1 = (e - h[i]) / f, t2 = (e + h[i]) / f;
                    if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; }
                    if (t1 > tmin) { tmin = t1; normal = f > 0f ? -u[i] : u[i]; }
                    if (t2 < tmax) tmax = t2;
                    if (tmin > tmax) return false;
                }
                else if (-e - h[i] > 0f || -e + h[i] < 0f) return false;
            }
            if (tmin < 0f) return false;
            t = tmin;
            return true;
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            Vector3 c; Vector3[] u = new Vector3[3]; float[] h = new float[3];
            World(out c, u, h);
            t = 0f; normal = Vector3.up;
            Vector3 q = c;
            for (int i = 0; i < 3; i++) q += u[i] * Mathf.Clamp(Vector3.Dot(o - c, u[i]), -h[i], h[i]);
            if ((o - q).sqrMagnitude <= r * r) return false;
            if (r <= 0f) return RayBox(o, d, c, u, h, out t, out normal);
            // The swept sphere meets the box where the ray meets the rounded box: three slabs grown by r, and the
            // twelve edges grown into capsules of radius r.
            bool hit = false;
            float best = float.PositiveInfinity, ti; Vector3 ni;
            for (int i = 0; i < 3; i++)
            {
                float[] hh = (float[])h.Clone(); hh[i] += r;
                if (RayBox(o, d, c, u, hh, out ti, out ni) && ti < best) { best = ti; normal = ni; hit = true; }
            }
            for (int i = 0; i < 3; i++)
            {
                int j = (i + 1) % 3, k = (i + 2) % 3;
                for (int sj = -1; sj <= 1; sj += 2)
                    for (int sk = -1; sk <= 1; sk += 2)
                    {
                        Vector3 m = c + u[j] * (h[j] * sj) + u[k] * (h[k] * sk);
                        if (RayCapsule(o, d, m - u[i] * h[i], m + u[i] * h[i], r, out ti, out ni) && ti < best) { best = ti; normal = ni; hit = true; }
                    }
            }
            t = best;
            return hit;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * MaxAbs(MaxAbs(s.x, s.y), s.z); } }

        public override Bounds bounds { get { return new Bounds(transform.TransformPoint(center), Vector3.one * (WorldRadius * 2f)); } }

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            Vector3 c = transform.TransformPoint(center);
            normal = Vector3.up;
            if (!RaySphere(o, d, c, WorldRadius + r, out t)) return false;
            normal = (o + d * t - c).normalized;
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1; // 0 = x, 1 = y, 2 = z

        void World(out Vector3 p0, out Vector3 p1, out float R)
        {
            Vector3 s = transform.lossyScale, axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float along = direction == 0 ? Mathf.Abs(s.x) : direction == 2 ? Mathf.Abs(s.z) : Mathf.Abs(s.y);
            R = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 2 ? MaxAbs(s.x, s.y) : MaxAbs(s.x, s.z));
            float half = Mathf.Max(height * along * 0.5f - R, 0f);
            Vector3 c = transform.TransformPoint(center), a = transform.TransformDirection(axis);
            p0 = c - a * half; p1 = c + a * half;
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 p0, p1; float R;
                World(out p0, out p1, out R);
                Vector3 min = Vector3.Min(p0, p1) - Vector3.one * R, max = Vector3.Max(p0, p1) + Vector3.one * R;
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal override bool Cast(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            Vector3 p0, p1; float R;
            World(out p0, out p1, out R);
            return RayCapsule(o, d, p0, p1, R + r, out t, out normal);
        }
    }
}
