// Stand-in for Unity UI (UnityEngine.UI): ScrollRect, a content rectangle moved inside a viewport. Normalized
// positions, scrolling by the wheel, clamping and the scrollbars' values and sizes are computed as Unity does from
// the content's and viewport's rectangles; dragging and inertia are not simulated (out-of-range content snaps back).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        public enum MovementType { Unrestricted = 0, Elastic = 1, Clamped = 2 }
        public enum ScrollbarVisibility { Permanent = 0, AutoHide = 1, AutoHideAndExpandViewport = 2 }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_Elasticity = 0.1f, m_DecelerationRate = 0.135f, m_ScrollSensitivity = 1f;
        [SerializeField] Scrollbar m_HorizontalScrollbar, m_VerticalScrollbar;
        /// <summary>
        /// These are stored only. The scrollbars are never hidden and the viewport is never resized
        /// here, unlike Unity's AutoHide and AutoHideAndExpandViewport.
        /// </summary>
        [SerializeField] ScrollbarVisibility m_HorizontalScrollbarVisibility, m_VerticalScrollbarVisibility;
        [SerializeField] float m_HorizontalScrollbarSpacing, m_VerticalScrollbarSpacing;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] Vector2 m_Velocity, m_PrevPosition;
        // Bounds in the viewport's space: [0] x, [1] y.
        [NonSerialized] readonly float[] vMin = new float[2], vMax = new float[2], cMin = new float[2], cMax = new float[2];

        public RectTransform content { get { return m_Content; } set { m_Content = value; } }
        public RectTransform viewport { get { return m_Viewport; } set { m_Viewport = value; } }
        public bool horizontal { get { return m_Horizontal; } set { m_Horizontal = value; } }
        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }
        public bool inertia { get { return m_Inertia; } set { m_Inertia = value; } }
        public MovementType movementType { get { return m_MovementType; } set { m_MovementType = value; } }
        public float elasticity { get { return m_Elasticity; } set { m_Elasticity = value; } }
        public float decelerationRate { get { return m_DecelerationRate; } set { m_DecelerationRate = value; } }
        public float scrollSensitivity { get { return m_ScrollSensitivity; } set { m_ScrollSensitivity = value; } }
        public ScrollbarVisibility horizontalScrollbarVisibility { get { return m_HorizontalScrollbarVisibility; } set { m_HorizontalScrollbarVisibility = value; } }
        public ScrollbarVisibility verticalScrollbarVisibility { get { return m_VerticalScrollbarVisibility; } set { m_VerticalScrollbarVisibility = value; } }
        public float horizontalScrollbarSpacing { get { return m_HorizontalScrollbarSpacing; } set { m_HorizontalScrollbarSpacing = value; } }
        public float verticalScrollbarSpacing { get { return m_VerticalScrollbarSpacing; } set { m_VerticalScrollbarSpacing = value; } }
        public ScrollRectEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }
        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public void StopMovement() { m_Velocity = Vector2.zero; }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set
            {
                if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
                m_HorizontalScrollbar = value;
                if (m_HorizontalScrollbar != null && isActiveAndEnabled) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
                m_VerticalScrollbar = value;
                if (m_VerticalScrollbar != null && isActiveAndEnabled) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        protected RectTransform viewRect { get { return m_Viewport != null ? m_Viewport : (RectTransform)transform; } }

        public Vector2 normalizedPosition
        {
            get { return new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition); }
            set { SetNormalizedPosition(value.x, 0); SetNormalizedPosition(value.y, 1); }
        }
        public float horizontalNormalizedPosition { get { return GetNormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }
        public float verticalNormalizedPosition { get { return GetNormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }
        void SetHorizontalNormalizedPosition(float value) { SetNormalizedPosition(value, 0); }
        void SetVerticalNormalizedPosition(float value) { SetNormalizedPosition(value, 1); }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.AddListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
        }

        protected override void OnDisable()
        {
            if (m_HorizontalScrollbar != null) m_HorizontalScrollbar.onValueChanged.RemoveListener(SetHorizontalNormalizedPosition);
            if (m_VerticalScrollbar != null) m_VerticalScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            m_Velocity = Vector2.zero;
            base.OnDisable();
        }

        /// <summary>The viewport's and the content's bounds in the viewport's space; content smaller than the
        /// viewport counts as the viewport's size, placed by its pivot.</summary>
        void UpdateBounds()
        {
            Rect v = viewRect.rect;
            vMin[0] = v.xMin; vMin[1] = v.yMin; vMax[0] = v.xMax; vMax[1] = v.yMax;
            if (m_Content == null) { for (int a = 0; a < 2; a++) { cMin[a] = vMin[a]; cMax[a] = vMax[a]; } return; }
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            cMin[0] = cMin[1] = float.MaxValue; cMax[0] = cMax[1] = float.MinValue;
            foreach (var c in corners)
            {
                Vector3 p = viewRect.InverseTransformPoint(c);
                cMin[0] = Math.Min(cMin[0], p.x); cMin[1] = Math.Min(cMin[1], p.y);
                cMax[0] = Math.Max(cMax[0], p.x); cMax[1] = Math.Max(cMax[1], p.y);
            }
            float[] pivot = { m_Content.pivot.x, m_Content.pivot.y };
            for (int a = 0; a < 2; a++)
            {
                float viewSize = vMax[a] - vMin[a], size = cMax[a] - cMin[a], excess = viewSize - size;
                if (excess <= 0f) continue;
                float center = (cMin[a] + cMax[a]) / 2f - excess * (pivot[a] - 0.5f);
                cMin[a] = center - viewSize / 2f; cMax[a] = center + viewSize / 2f;
            }
        }

        float GetNormalizedPosition(int a)
        {
            UpdateBounds();
            float hidden = (cMax[a] - cMin[a]) - (vMax[a] - vMin[a]);
            if (hidden <= 0f) return vMin[a] > cMin[a] ? 1f : 0f;
            return (vMin[a] - cMin[a]) / hidden;
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null) return;
            UpdateBounds();
            float hidden = (cMax[axis] - cMin[axis]) - (vMax[axis] - vMin[axis]);
            float delta = vMin[axis] - value * hidden - cMin[axis];
            if (Math.Abs(delta) <= 0.01f) return;
            Vector3 p = m_Content.localPosition;
            if (axis == 0) p.x += delta; else p.y += delta;
            m_Content.localPosition = p;
            if (axis == 0) m_Velocity.x = 0f; else m_Velocity.y = 0f;
        }

        /// <summary>How far the content, moved by delta, must move back to cover the viewport (none if Unrestricted).</summary>
        Vector2 CalculateOffset(Vector2 delta)
        {
            var offset = Vector2.zero;
            if (m_MovementType == MovementType.Unrestricted) return offset;
            UpdateBounds();
            if (m_Horizontal)
            {
                float minOffset = vMin[0] - (cMin[0] + delta.x), maxOffset = vMax[0] - (cMax[0] + delta.x);
                if (minOffset < -0.001f) offset.x = minOffset; else if (maxOffset > 0.001f) offset.x = maxOffset;
            }
            if (m_Vertical)
            {
                float minOffset = vMin[1] - (cMin[1] + delta.y), maxOffset = vMax[1] - (cMax[1] + delta.y);
                if (maxOffset > 0.001f) offset.y = maxOffset; else if (minOffset < -0.001f) offset.y = minOffset;
            }
            return offset;
        }

        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            Vector2 current = m_Content.anchoredPosition;
            if (!m_Horizontal) position.x = current.x;
            if (!m_Vertical) position.y = current.y;
            if (position.x != current.x || position.y != current.y) m_Content.anchoredPosition = position;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1f;
            if (m_Vertical && !m_Horizontal) { if (Math.Abs(delta.x) > Math.Abs(delta.y)) delta.y = delta.x; delta.x = 0f; }
            if (m_Horizontal && !m_Vertical) { if (Math.Abs(delta.y) > Math.Abs(delta.x)) delta.x = delta.y; delta.y = 0f; }
            Vector2 position = m_Content.anchoredPosition + delta * m_ScrollSensitivity;
            if (m_MovementType == MovementType.Clamped) position += CalculateOffset(position - m_Content.anchoredPosition);
            SetContentAnchoredPosition(position);
        }

        protected virtual void LateUpdate()
        {
            if (m_Content == null) return;
            // Any out-of-range offset is applied in one frame for both Elastic and Clamped. Unity
            // eases Elastic content back over elasticity seconds and keeps moving content by its
            // velocity while inertia is on. Here velocity, inertia, elasticity and
            // decelerationRate never move the content: velocity changes only through its setter or
            // is zeroed.
            Vector2 offset = CalculateOffset(Vector2.zero);
            if (offset.x != 0f || offset.y != 0f) SetContentAnchoredPosition(m_Content.anchoredPosition + offset);
            Vector2 position = m_Content.anchoredPosition;
            // Only a change of anchored position fires onValueChanged here. Unity also fires it
            // when the content's or viewport's bounds change, such as content resized in place.
            if (position.x != m_PrevPosition.x || position.y != m_PrevPosition.y)
            {
                m_PrevPosition = position;
                m_OnValueChanged.Invoke(normalizedPosition);
            }
            // Runs every frame here, while Unity refreshes the scrollbars in LateUpdate only when
            // the position or bounds have changed.
            UpdateScrollbars();
        }

        void UpdateScrollbars()
        {
            UpdateBounds();
            if (m_HorizontalScrollbar != null)
            {
                float size = cMax[0] - cMin[0];
                m_HorizontalScrollbar.size = size > 0f ? Mathf.Clamp01((vMax[0] - vMin[0]) / size) : 1f;
                m_HorizontalScrollbar.value = horizontalNormalizedPosition;
            }
            if (m_VerticalScrollbar != null)
            {
                float size = cMax[1] - cMin[1];
                m_VerticalScrollbar.size = size > 0f ? Mathf.Clamp01((vMax[1] - vMin[1]) / size) : 1f;
                m_VerticalScrollbar.value = verticalNormalizedPosition;
            }
        }
    }
}
