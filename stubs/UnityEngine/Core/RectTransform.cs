// Stand-in for UnityEngine.RectTransform (Unity engine): sizeDelta and anchoredPosition; anchors and pivot stay at the
// centre, so the anchored position is the Transform's local one.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        [NonSerialized] internal Vector2 m_SizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        public Vector2 anchoredPosition
        {
            get { return new Vector2(m_LocalPosition.x, m_LocalPosition.y); }
            set { m_LocalPosition = new Vector3(value.x, value.y, m_LocalPosition.z); }
        }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
    }
}
