// Stand-in for UnityEngine.UI.Image (Unity engine, not available here): draws nothing; keeps its sprite, type and fill.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        private Sprite m_sprite;
        private Type m_type = Type.Simple;
        private float m_fillAmount = 1f;
        private bool m_preserveAspect;

        public Sprite sprite
        {
            get { return m_sprite; }
            set { m_sprite = value; }
        }

        public Type type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public float fillAmount
        {
            get { return m_fillAmount; }
            set { m_fillAmount = Mathf.Clamp01(value); }
        }

        public bool preserveAspect
        {
            get { return m_preserveAspect; }
            set { m_preserveAspect = value; }
        }
    }
}
