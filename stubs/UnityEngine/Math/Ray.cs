// Stand-in for UnityEngine.Ray (Unity engine math): origin and normalized direction.
using System;
using System.Globalization;

namespace UnityEngine
{
    [Serializable]
    public struct Ray
    {
        [SerializeField] Vector3 m_Origin;
        [SerializeField] Vector3 m_Direction;

        public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }

        /// <summary>
        /// Get-only here; Unity's Ray also lets origin and direction be set, normalizing the new
        /// direction.
        /// </summary>
        public Vector3 origin => m_Origin;
        public Vector3 direction => m_Direction;

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "Origin: {0}, Dir: {1}", m_Origin, m_Direction);
    }
}
