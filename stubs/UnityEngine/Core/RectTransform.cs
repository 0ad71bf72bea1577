// Stand-in for the Unity engine (UnityEngine): RectTransform, a Transform with a rectangle laid out against its
// parent's rectangle through anchors, pivot, anchored position and size delta (kept as plain values, as Unity keeps
// them; nothing is drawn).
using System;

namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public enum Axis { Horizontal = 0, Vertical = 1 }
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }

        [NonSerialized] Vector2 m_AnchoredPosition;
        [NonSerialized] float m_LocalZ;

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);
        public Vector2 anchoredPosition { get { return m_AnchoredPosition; } set { m_AnchoredPosition = value; } }
        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalZ); }
            set { m_AnchoredPosition = new Vector2(value.x, value.y); m_LocalZ = value.z; }
        }

        internal override void CopyLocal(Transform from)
        {
            base.CopyLocal(from);
            if (!(from is RectTransform r)) { localPosition = from.localPosition; return; }
            anchorMin = r.anchorMin; anchorMax = r.anchorMax; pivot = r.pivot; sizeDelta = r.sizeDelta;
            m_AnchoredPosition = r.m_AnchoredPosition; m_LocalZ = r.m_LocalZ;
        }

        Rect ParentRect { get { return parentInternal is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f); } }

        /// <summary>The point of the parent's rectangle that the anchored position is measured from.</summary>
        Vector2 AnchorReference
        {
            get
            {
                Rect p = ParentRect;
                return new Vector2(p.x + Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) * p.width,
                                   p.y + Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) * p.height);
            }
        }

        public override Vector3 localPosition
        {
            get { Vector2 r = AnchorReference; return new Vector3(r.x + m_AnchoredPosition.x, r.y + m_AnchoredPosition.y, m_LocalZ); }
            set { Vector2 r = AnchorReference; m_AnchoredPosition = new Vector2(value.x - r.x, value.y - r.y); m_LocalZ = value.z; }
        }

        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                Vector2 size = new Vector2(sizeDelta.x + (anchorMax.x - anchorMin.x) * p.width, sizeDelta.y + (anchorMax.y - anchorMin.y) * p.height);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Rect p = ParentRect;
            Vector2 s = sizeDelta;
            if (axis == Axis.Horizontal) s.x = size - (anchorMax.x - anchorMin.x) * p.width;
            else s.y = size - (anchorMax.y - anchorMin.y) * p.height;
            sizeDelta = s;
        }

        /// <summary>
        /// The body is empty in this stub, yet nothing goes stale, since rect and localPosition are
        /// worked out from the stored values on every read; in Unity this call recomputes cached
        /// rectangle data.
        /// </summary>
        public void ForceUpdateRectTransforms() { }

        /// <summary>The corners of the rectangle in world space: bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        /// <summary>
        /// A null array or one with fewer than four elements throws here, from GetLocalCorners and
        /// so from GetWorldCorners too; Unity logs an error and fills nothing.
        /// </summary>
        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }
    }
}
