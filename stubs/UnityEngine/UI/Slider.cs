// Stand-in for UnityEngine.UI.Slider (Unity engine, not available here): a value clamped to [minValue, maxValue];
// setting a new value calls onValueChanged, as Unity does.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [System.Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_minValue;
        private float m_maxValue = 1f;
        private bool m_wholeNumbers;
        private float m_value;
        private SliderEvent m_onValueChanged = new SliderEvent();

        public float minValue
        {
            get { return m_minValue; }
            set { m_minValue = value; Set(m_value, false); }
        }

        public float maxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; Set(m_value, false); }
        }

        public bool wholeNumbers
        {
            get { return m_wholeNumbers; }
            set { m_wholeNumbers = value; Set(m_value, false); }
        }

        public float value
        {
            get { return m_value; }
            set { Set(value, true); }
        }

        public float normalizedValue
        {
            get { return Mathf.Approximately(m_minValue, m_maxValue) ? 0f : Mathf.InverseLerp(m_minValue, m_maxValue, m_value); }
            set { this.value = Mathf.Lerp(m_minValue, m_maxValue, value); }
        }

        public SliderEvent onValueChanged
        {
            get { return m_onValueChanged; }
            set { m_onValueChanged = value; }
        }

        private void Set(float input, bool sendCallback)
        {
            float clamped = Mathf.Clamp(input, Mathf.Min(m_minValue, m_maxValue), Mathf.Max(m_minValue, m_maxValue));
            if (m_wholeNumbers)
            {
                clamped = Mathf.Round(clamped);
            }
            if (m_value == clamped)
            {
                return;
            }
            // Only the number changes here. Unity's Slider also moves its fill and handle rects at
            // this point, but this stub has none to move.
            m_value = clamped;
            if (sendCallback && m_onValueChanged != null)
            {
                m_onValueChanged.Invoke(clamped);
            }
        }
    }
}
