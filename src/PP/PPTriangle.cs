/*
 * Holds a triangle's three corners and samples random points spread evenly over its area.
 */
namespace PP
{
    using UnityEngine;

    public class PPTriangle
    {
        public Vector3 V1;
        public Vector3 V2;
        public Vector3 V3;
        public float Length;

        public PPTriangle(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            V1 = v1;
            V2 = v2;
            V3 = v3;
            // Length is the sum of the squared edge lengths, not an actual length or area.
            Length = (v1 - v2).sqrMagnitude + (v1 - v3).sqrMagnitude + (v2 - v3).sqrMagnitude;
        }

        public Vector3 GetPoint()
        {
            //random point with probabilistic distribution in a triangle.
            float a1 = Mathf.Sqrt(Random.Range(0f, 1f));
            float a2 = Random.Range(0f, 1f);

            // a1 picks a segment parallel to the V2–V3 edge at fraction a1 from V1, and a2 picks a
            // point along it. The square root compensates for segments growing longer away from
            // V1.
            Vector3 ps1 = (V1) + (V3 - V1) * a1;
            Vector3 ps2 = (V1) + (V2 - V1) * a1;
            return (ps1) + (ps2 - ps1) * a2;
        }
    }
}
