// Stand-in for UnityEngine.UI.RawImage (Unity engine, not available here): draws nothing; keeps its texture and uvRect.
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
        private Texture m_texture;
        private Rect m_uvRect = new Rect(0f, 0f, 1f, 1f);

        public Texture texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public Rect uvRect
        {
            get { return m_uvRect; }
            set { m_uvRect = value; }
        }
    }
}
