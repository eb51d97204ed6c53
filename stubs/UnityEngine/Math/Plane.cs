// Stand-in for UnityEngine.Plane (Unity engine math): plane as normal and distance (dot(normal, p) + distance = 0).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity, there are no Raycast, normal or distance members.
    /// </summary>
    [Serializable]
    public struct Plane
    {
        [SerializeField] Vector3 m_Normal;
        [SerializeField] float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }

        // True on the side the normal points to.
        public bool GetSide(Vector3 point) => Vector3.Dot(m_Normal, point) + m_Distance > 0f;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "(normal:{0}, distance:{1:F1})", m_Normal, m_Distance);
    }
}
