// Stand-in for Unity UI (UnityEngine.UI): Scrollbar, a value from 0 to 1 (in steps if numberOfSteps > 1) and a
// handle size, calling onValueChanged when the value changes; its handle is anchored at the value as Unity does.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Scrollbar, this stub handles no drag, click or move input, so its value
    /// changes only through value, SetValueWithoutNotify or numberOfSteps.
    /// </summary>
    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_Value;
        [SerializeField] float m_Size = 0.2f;
        [SerializeField] int m_NumberOfSteps;
        [SerializeField] ScrollEvent m_OnValueChanged = new ScrollEvent();

        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); UpdateVisuals(); } }
        public int numberOfSteps { get { return m_NumberOfSteps; } set { m_NumberOfSteps = value; Set(m_Value, true); UpdateVisuals(); } }
        public ScrollEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value
        {
            get
            {
                float v = m_Value;
                if (m_NumberOfSteps > 1) v = Mathf.Round(v * (m_NumberOfSteps - 1)) / (m_NumberOfSteps - 1);
                return v;
            }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }

        void Set(float input, bool sendCallback)
        {
            float old = m_Value;
            m_Value = Mathf.Clamp01(input);
            if (old == m_Value) return;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }

        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        void UpdateVisuals()
        {
            if (m_HandleRect == null) return;
            bool reversed = m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom;
            float movement = Mathf.Clamp01(value) * (1f - m_Size);
            float lo = reversed ? 1f - movement - m_Size : movement, hi = reversed ? 1f - movement : movement + m_Size;
            Vector2 min = Vector2.zero, max = Vector2.one;
            if (m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft) { min.x = lo; max.x = hi; }
            else { min.y = lo; max.y = hi; }
            m_HandleRect.anchorMin = min;
            m_HandleRect.anchorMax = max;
        }
    }
}
