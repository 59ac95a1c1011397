// Stand-in for UnityEngine.Sprite (Unity engine, not available here): no art; a name, and the texture, rect and pivot
// it was made from.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        private Texture2D m_texture;
        private Rect m_rect;
        private Vector2 m_pivot;

        /// <summary>Host-facing: a blank sprite (give it a name).</summary>
        public Sprite()
        {
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            Sprite sprite = new Sprite();
            sprite.m_texture = texture;
            sprite.m_rect = rect;
            sprite.m_pivot = pivot;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }

        public Texture2D texture
        {
            get { return m_texture; }
        }

        public Rect rect
        {
            get { return m_rect; }
        }

        public Vector2 pivot
        {
            get { return m_pivot; }
        }
    }
}
