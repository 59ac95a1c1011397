// Stand-in for UnityEngine.UI.Dropdown (Unity engine, not available here): a list of options and the chosen index;
// setting a new value calls onValueChanged, as Unity does.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
    {
        [System.Serializable]
        public class OptionData
        {
            private string m_text;
            private Sprite m_image;

            public OptionData()
            {
            }

            public OptionData(string text)
            {
                m_text = text;
            }

            public OptionData(string text, Sprite image)
            {
                m_text = text;
                m_image = image;
            }

            public string text
            {
                get { return m_text; }
                set { m_text = value; }
            }

            public Sprite image
            {
                get { return m_image; }
                set { m_image = value; }
            }
        }

        [System.Serializable]
        public class DropdownEvent : UnityEvent<int>
        {
        }

        private List<OptionData> m_options = new List<OptionData>();
        private int m_value;
        private DropdownEvent m_onValueChanged = new DropdownEvent();

        public List<OptionData> options
        {
            get { return m_options; }
            set { m_options = value; }
        }

        public int value
        {
            get { return m_value; }
            set
            {
                int clamped = Mathf.Clamp(value, 0, Mathf.Max(0, m_options.Count - 1));
                if (clamped == m_value)
                {
                    return;
                }
                m_value = clamped;
                if (m_onValueChanged != null)
                {
                    m_onValueChanged.Invoke(m_value);
                }
            }
        }

        public DropdownEvent onValueChanged
        {
            get { return m_onValueChanged; }
            set { m_onValueChanged = value; }
        }

        public void AddOptions(List<string> options)
        {
            for (int i = 0; i < options.Count; i++)
            {
                m_options.Add(new OptionData(options[i]));
            }
        }

        public void AddOptions(List<OptionData> options)
        {
            m_options.AddRange(options);
        }

        public void ClearOptions()
        {
            m_options.Clear();
            m_value = 0;
        }

        /// <summary>
        /// The body is empty here, while Unity redraws the caption's text and image from the chosen
        /// option.
        /// </summary>
        public void RefreshShownValue()
        {
        }
    }
}
