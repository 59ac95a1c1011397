// Stand-in for UnityEngine.Texture (Unity engine, not available here): no pixels; a name and a size.
namespace UnityEngine
{
    public class Texture : Object
    {
        private int m_width;
        private int m_height;

        /// <summary>Host-facing: a blank texture (give it a name and a size).</summary>
        public Texture()
        {
        }

        public virtual int width
        {
            get { return m_width; }
            set { m_width = value; }
        }

        public virtual int height
        {
            get { return m_height; }
            set { m_height = value; }
        }
    }
}
