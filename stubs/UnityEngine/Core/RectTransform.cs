// Stand-in for UnityEngine (engine core): RectTransform (anchors, pivot and size; position kept in the Transform's localPosition).
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 m_anchorMin = new Vector2(0.5f, 0.5f), m_anchorMax = new Vector2(0.5f, 0.5f), m_pivot = new Vector2(0.5f, 0.5f);
        Vector2 m_sizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        Vector2 ParentSize => m_parent is RectTransform p ? p.rect.size : Vector2.zero;
        // the point in the parent's space from which anchoredPosition is measured
        Vector2 AnchorRef
        {
            get
            {
                if (!(m_parent is RectTransform p)) return Vector2.zero;
                Rect r = p.rect;
                return new Vector2(r.x + r.width * Mathf.Lerp(m_anchorMin.x, m_anchorMax.x, m_pivot.x),
                                   r.y + r.height * Mathf.Lerp(m_anchorMin.y, m_anchorMax.y, m_pivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get => new Vector2(m_localPosition.x, m_localPosition.y) - AnchorRef;
            set { Vector2 a = AnchorRef + value; localPosition = new Vector3(a.x, a.y, m_localPosition.z); }
        }
        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, m_localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); m_localPosition.z = value.z; }
        }
        public Vector2 anchorMin { get => m_anchorMin; set { Vector2 a = anchoredPosition; m_anchorMin = value; anchoredPosition = a; } }
        public Vector2 anchorMax { get => m_anchorMax; set { Vector2 a = anchoredPosition; m_anchorMax = value; anchoredPosition = a; } }
        public Vector2 pivot { get => m_pivot; set { Vector2 a = anchoredPosition; m_pivot = value; anchoredPosition = a; } }
        public Vector2 sizeDelta { get => m_sizeDelta; set => m_sizeDelta = value; }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = m_sizeDelta.x + ps.x * (m_anchorMax.x - m_anchorMin.x), h = m_sizeDelta.y + ps.y * (m_anchorMax.y - m_anchorMin.y);
                return new Rect(-m_pivot.x * w, -m_pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_sizeDelta, m_pivot);
            set
            {
                Vector2 d = value - offsetMin;
                m_sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - m_pivot);
            }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - m_pivot);
            set
            {
                Vector2 d = value - offsetMax;
                m_sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, m_pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 ps = ParentSize;
            if (axis == Axis.Horizontal) m_sizeDelta.x = size - ps.x * (m_anchorMax.x - m_anchorMin.x);
            else m_sizeDelta.y = size - ps.y * (m_anchorMax.y - m_anchorMin.y);
        }

        /// <summary>
        /// An array with fewer than four elements throws IndexOutOfRangeException in this stub,
        /// whereas Unity logs an error and returns without writing.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0);
        }
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }
        /// <summary>
        /// The body is empty in this stub because rect and anchoredPosition are worked out again on
        /// every read. Unity uses this call to force a recalculation that is still pending.
        /// </summary>
        public void ForceUpdateRectTransforms() { }
    }
}
