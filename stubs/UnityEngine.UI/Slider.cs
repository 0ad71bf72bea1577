// Stand-in for Unity UI (UnityEngine.UI): Slider, a value between minValue and maxValue (whole numbers if asked),
// calling onValueChanged when it changes; its fill and handle rectangles are anchored at the value as Unity does. Selected,
// a move along its direction steps it (1 for whole numbers, else a tenth of its range).
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Slider, this stub takes no drag or click input, so only value,
    /// normalizedValue, the range setters and moves change it.
    /// </summary>
    public class Slider : Selectable, UnityEngine.EventSystems.IMoveHandler
    {
        public enum Direction { LeftToRight = 0, RightToLeft = 1, BottomToTop = 2, TopToBottom = 3 }
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        [SerializeField] RectTransform m_FillRect, m_HandleRect;
        [SerializeField] Direction m_Direction = Direction.LeftToRight;
        [SerializeField] float m_MinValue, m_MaxValue = 1f;
        [SerializeField] bool m_WholeNumbers;
        [SerializeField] protected float m_Value;
        [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect { get { return m_FillRect; } set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get { return m_HandleRect; } set { m_HandleRect = value; UpdateVisuals(); } }
        public Direction direction { get { return m_Direction; } set { m_Direction = value; UpdateVisuals(); } }
        public float minValue { get { return m_MinValue; } set { if (m_MinValue == value) return; m_MinValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public float maxValue { get { return m_MaxValue; } set { if (m_MaxValue == value) return; m_MaxValue = value; Set(m_Value, true); UpdateVisuals(); } }
        public bool wholeNumbers { get { return m_WholeNumbers; } set { if (m_WholeNumbers == value) return; m_WholeNumbers = value; Set(m_Value, true); UpdateVisuals(); } }
        public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
        public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float normalizedValue
        {
            get { return Mathf.Approximately(minValue, maxValue) ? 0f : Mathf.InverseLerp(minValue, maxValue, value); }
            set { this.value = Mathf.Lerp(minValue, maxValue, value); }
        }

        float ClampValue(float input)
        {
            float v = Mathf.Clamp(input, minValue, maxValue);
            return m_WholeNumbers ? Mathf.Round(v) : v;
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = ClampValue(input);
            if (m_Value == v) return;
            m_Value = v;
            UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }

        protected override void OnEnable() { base.OnEnable(); Set(m_Value, false); UpdateVisuals(); }

        bool Reversed { get { return m_Direction == Direction.RightToLeft || m_Direction == Direction.TopToBottom; } }
        int Axis { get { return m_Direction == Direction.LeftToRight || m_Direction == Direction.RightToLeft ? 0 : 1; } }

        void UpdateVisuals()
        {
            float n = normalizedValue;
            if (m_FillRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                // A filled Image as fill is still anchored here, unlike Unity, which sets its
                // fillAmount to the normalized value and keeps the anchors over the whole bar.
                if (Reversed) Put(ref min, 1f - n); else Put(ref max, n);
                m_FillRect.anchorMin = min;
                m_FillRect.anchorMax = max;
            }
            if (m_HandleRect != null)
            {
                Vector2 min = Vector2.zero, max = Vector2.one;
                Put(ref min, Reversed ? 1f - n : n);
                Put(ref max, Reversed ? 1f - n : n);
                m_HandleRect.anchorMin = min;
                m_HandleRect.anchorMax = max;
            }
        }

        public virtual void OnMove(UnityEngine.EventSystems.AxisEventData eventData)
        {
            if (!IsActive() || !IsInteractable()) return;
            float step = m_WholeNumbers ? 1f : (m_MaxValue - m_MinValue) * 0.1f, along = Axis == 0 ? eventData.moveVector.x : eventData.moveVector.y;
            // The step is scaled by the move vector's component here, unlike Unity, which moves a
            // full step for the move direction and only when no selectable lies that way.
            if (along != 0f) Set(value + (Reversed ? -along : along) * step, true);
        }

        void Put(ref Vector2 v, float f) { if (Axis == 0) v.x = f; else v.y = f; }
    }
}
