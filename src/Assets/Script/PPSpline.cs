/*
 * Turns ControlPoints into a Catmull-Rom polyline. RefreshSpline rebuilds the samples and each
 * sample's running length from the points. InterpolateByLen uses the lengths to find a point at a
 * fraction of the total length. Points added after a refresh are not seen until RefreshSpline runs
 * again, and Clear empties both the points and the samples.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PP
{
    // A Catmull-Rom spline through control points, sampled Granularity times per segment,
    // that can be read at a fraction of its length (used by PPShrinkTrailRenderer).
    public class PPSpline
    {
        public class ControlPoint
        {
            public Vector3 Position;
            public Vector3 Normal;

            public ControlPoint(Vector3 position, Vector3 normal)
            {
                Position = position;
                Normal = normal;
            }
        }

        public int Granularity = 20;

        public List<ControlPoint> ControlPoints = new List<ControlPoint>();

        protected List<Vector3> _samples = new List<Vector3>();
        protected List<float> _sampleLens = new List<float>();//length of the spline up to each sample

        public void Clear()
        {
            ControlPoints.Clear();
            _samples.Clear();
            _sampleLens.Clear();
        }

        public void AddControlPoint(Vector3 pos, Vector3 normal)
        {
            ControlPoints.Add(new ControlPoint(pos, normal));
        }

        public void RefreshSpline()
        {
            _samples.Clear();
            _sampleLens.Clear();
            int count = ControlPoints.Count;
            if (count == 0)
                return;
            // Granularity below 1 still gives one step. Each segment adds samples at t = 0,
            // 1/steps, … and stops short of 1, so the next segment's start is not doubled. For
            // example, 3 points at 20 steps give 2*20+1 = 41 samples.
            int steps = Mathf.Max(1, Granularity);
            for (int i = 0; i < count - 1; i++)
            {
                // The end segments reuse their own edge point as the missing neighbour, so the
                // curve still starts and ends on the first and last points.
                Vector3 p0 = ControlPoints[Mathf.Max(i - 1, 0)].Position;
                Vector3 p1 = ControlPoints[i].Position;
                Vector3 p2 = ControlPoints[i + 1].Position;
                Vector3 p3 = ControlPoints[Mathf.Min(i + 2, count - 1)].Position;
                for (int s = 0; s < steps; s++)
                {
                    AddSample(CatmullRom(p0, p1, p2, p3, (float)s / steps));
                }
            }
            // The last point closes the curve. With a single control point it is the only sample,
            // with length 0.
            AddSample(ControlPoints[count - 1].Position);
        }

        // t: 0 at the first control point, 1 at the last, by length along the spline
        public Vector3 InterpolateByLen(float t)
        {
            if (_samples.Count == 0)
                return Vector3.zero;
            // For example, a total length of 10 and t 0.35 give len 3.5. The loop then lerps
            // between the two samples whose running lengths bracket 3.5. With one sample the loop
            // does not run and that sample is returned.
            float len = Mathf.Clamp01(t) * _sampleLens[_sampleLens.Count - 1];
            for (int i = 1; i < _samples.Count; i++)
            {
                if (_sampleLens[i] >= len)
                {
                    float segLen = _sampleLens[i] - _sampleLens[i - 1];
                    // Repeated points give a zero-length step, so f is set to 0 there rather than
                    // dividing by zero.
                    float f = segLen > 0f ? (len - _sampleLens[i - 1]) / segLen : 0f;
                    return Vector3.Lerp(_samples[i - 1], _samples[i], f);
                }
            }
            return _samples[_samples.Count - 1];
        }

        private void AddSample(Vector3 p)
        {
            // Lengths are straight-line sums between samples, so they only approximate the curve's
            // true length, more closely as Granularity grows.
            float len = _samples.Count == 0 ? 0f : _sampleLens[_sampleLens.Count - 1] + (p - _samples[_samples.Count - 1]).magnitude;
            _samples.Add(p);
            _sampleLens.Add(len);
        }

        private static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float t2 = t * t;
            float t3 = t2 * t;
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }
    }
}
