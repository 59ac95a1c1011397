// Stand-in for UnityEngine.UI.InputField (Unity engine, not available here): the player's text (the host types it);
// setting new text calls onValueChanged; the host calls onEndEdit when the player is done.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [System.Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [System.Serializable]
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_text = "";
        private int m_characterLimit;
        private SubmitEvent m_onEndEdit = new SubmitEvent();
        private OnChangeEvent m_onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return m_text; }
            set
            {
                // Here only null and the character limit shape the new text; Unity also strips
                // null characters, drops newlines on a single line and applies its character
                // validation.
                string newText = value ?? "";
                if (m_characterLimit > 0 && newText.Length > m_characterLimit)
                {
                    newText = newText.Substring(0, m_characterLimit);
                }
                if (newText == m_text)
                {
                    return;
                }
                m_text = newText;
                if (m_onValueChanged != null)
                {
                    m_onValueChanged.Invoke(m_text);
                }
            }
        }

        public int characterLimit
        {
            get { return m_characterLimit; }
            set { m_characterLimit = Mathf.Max(0, value); }
        }

        public SubmitEvent onEndEdit
        {
            get { return m_onEndEdit; }
            set { m_onEndEdit = value; }
        }

        public OnChangeEvent onValueChanged
        {
            get { return m_onValueChanged; }
            set { m_onValueChanged = value; }
        }
    }
}
