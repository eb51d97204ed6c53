// Stand-in for UnityEngine.RectTransform (Unity engine): anchors, pivot, sizeDelta and anchoredPosition over the
// Transform's localPosition, the rect inside the parent's rect, corners.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [NonSerialized] internal Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [NonSerialized] internal Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [NonSerialized] internal Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        internal RectTransform() { }

        Rect ParentRect { get { return m_Parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(pr.x + pr.width * (m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x),
                                   pr.y + pr.height * (m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 r = AnchorReference; return new Vector2(m_LocalPosition.x - r.x, m_LocalPosition.y - r.y); }
            set { Vector2 r = AnchorReference; localPosition = new Vector3(r.x + value.x, r.y + value.y, m_LocalPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, m_LocalPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); localPosition = new Vector3(m_LocalPosition.x, m_LocalPosition.y, value.z); }
        }
        public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; hasChanged = true; } }
        public Vector2 anchorMin { get { return m_AnchorMin; } set { Vector2 a = anchoredPosition; m_AnchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get { return m_AnchorMax; } set { Vector2 a = anchoredPosition; m_AnchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get { return m_Pivot; } set { Vector2 a = anchoredPosition; m_Pivot = value; anchoredPosition = a; } }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }
        public Vector2 offsetMin
        {
            get { Vector2 a = anchoredPosition; return new Vector2(a.x - m_SizeDelta.x * m_Pivot.x, a.y - m_SizeDelta.y * m_Pivot.y); }
            set
            {
                Vector2 cur = offsetMin, d = new Vector2(value.x - cur.x, value.y - cur.y), a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x - d.x, m_SizeDelta.y - d.y);
                anchoredPosition = new Vector2(a.x + d.x * (1f - m_Pivot.x), a.y + d.y * (1f - m_Pivot.y));
            }
        }
        public Vector2 offsetMax
        {
            get { Vector2 a = anchoredPosition; return new Vector2(a.x + m_SizeDelta.x * (1f - m_Pivot.x), a.y + m_SizeDelta.y * (1f - m_Pivot.y)); }
            set
            {
                Vector2 cur = offsetMax, d = new Vector2(value.x - cur.x, value.y - cur.y), a = anchoredPosition;
                m_SizeDelta = new Vector2(m_SizeDelta.x + d.x, m_SizeDelta.y + d.y);
                anchoredPosition = new Vector2(a.x + d.x * m_Pivot.x, a.y + d.y * m_Pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect pr = ParentRect;
            if (axis == Axis.Horizontal) m_SizeDelta.x = size - pr.width * (m_AnchorMax.x - m_AnchorMin.x);
            else m_SizeDelta.y = size - pr.height * (m_AnchorMax.y - m_AnchorMin.y);
            hasChanged = true;
        }
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.x, r.y, 0f);
            fourCornersArray[1] = new Vector3(r.x, r.y + r.height, 0f);
            fourCornersArray[2] = new Vector3(r.x + r.width, r.y + r.height, 0f);
            fourCornersArray[3] = new Vector3(r.x + r.width, r.y, 0f);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            Matrix4x4 m = localToWorldMatrix;
            for (int i = 0; i < 4; i++) fourCornersArray[i] = m.MultiplyPoint3x4(fourCornersArray[i]);
        }
        public void ForceUpdateRectTransforms() { }
    }
}
