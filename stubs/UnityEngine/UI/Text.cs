// Stand-in for UnityEngine.UI.Text (Unity engine, not available here): draws nothing; keeps its text and font size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_text = "";
        private int m_fontSize = 14;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? ""; }
        }

        public int fontSize
        {
            get { return m_fontSize; }
            set { m_fontSize = value; }
        }
    }
}
