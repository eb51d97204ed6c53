// Stand-in for Xft.XSpline / XSplineComponent (Xffect, asset-store effect plugin): a Catmull-Rom spline through control
// points, walked by distance along it (SplineIterator). XSplineComponent's points are its ControlPoints (local space).
using System.Collections.Generic;
using UnityEngine;

namespace Xft
{
    public class XSpline
    {
        const int SamplesPerSegment = 32;

        readonly List<Vector3> points;
        readonly List<float> lengths = new List<float>();

        public XSpline(IList<Vector3> controlPoints)
        {
            points = new List<Vector3>(controlPoints);
            lengths.Add(0f);
            Vector3 prev = Evaluate(0f);
            int samples = Mathf.Max(1, (points.Count - 1) * SamplesPerSegment);
            for (int i = 1; i <= samples; i++)
            {
                Vector3 p = Evaluate(i / (float)samples);
                lengths.Add(lengths[i - 1] + Vector3.Distance(prev, p));
                prev = p;
            }
        }

        public float Length
        {
            get { return lengths[lengths.Count - 1]; }
        }

        // Point at normalized parameter t (0 = first control point, 1 = last), local space.
        Vector3 Evaluate(float t)
        {
            if (points.Count == 0)
            {
                return Vector3.zero;
            }
            if (points.Count == 1)
            {
                return points[0];
            }
            float f = Mathf.Clamp01(t) * (points.Count - 1);
            int i = Mathf.Min((int)f, points.Count - 2);
            float u = f - i;
            Vector3 p0 = points[Mathf.Max(i - 1, 0)], p1 = points[i], p2 = points[i + 1], p3 = points[Mathf.Min(i + 2, points.Count - 1)];
            float u2 = u * u, u3 = u2 * u;
            return 0.5f * ((2f * p1) + (-p0 + p2) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (-p0 + 3f * p1 - 3f * p2 + p3) * u3);
        }

        // Point at distance `len` along the spline (clamped to its ends), local space.
        Vector3 InterpolateByLen(float len)
        {
            if (len <= 0f || lengths.Count < 2)
            {
                return Evaluate(0f);
            }
            if (len >= Length)
            {
                return Evaluate(1f);
            }
            int lo = 0, hi = lengths.Count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (lengths[mid] < len)
                {
                    lo = mid;
                }
                else
                {
                    hi = mid;
                }
            }
            float seg = lengths[hi] - lengths[lo];
            float frac = seg > 0f ? (len - lengths[lo]) / seg : 0f;
            return Evaluate((lo + frac) / (lengths.Count - 1));
        }

        public SplineIterator GetIterator()
        {
            return new SplineIterator(this);
        }

        public class SplineIterator
        {
            readonly XSpline spline;
            Transform transform;
            float offset;

            public SplineIterator(XSpline spline)
            {
                this.spline = spline;
            }

            public void SetTransform(Transform t)
            {
                transform = t;
            }

            // Distance along the spline.
            public void SetOffset(float offset)
            {
                this.offset = offset;
            }

            public void Reset()
            {
                offset = 0f;
            }

            // World position, through the transform given to SetTransform.
            public Vector3 GetPosition()
            {
                return transform.TransformPoint(spline.InterpolateByLen(offset));
            }
        }
    }

    public class XSplineComponent : MonoBehaviour
    {
        public List<Vector3> ControlPoints = new List<Vector3>();

        XSpline spline;

        public XSpline Spline
        {
            get { return spline ?? (spline = new XSpline(ControlPoints)); }
        }
    }
}
