// Stand-in for UnityEngine.RenderTexture (Unity engine, not available here): nothing is rendered into it; a size and
// the flags that are set; RenderTexture.active is kept.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        private static RenderTexture s_active;

        private int m_depth;
        private bool m_autoGenerateMips = true;
        private bool m_created;

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
            m_depth = depth;
            name = "";
        }

        public static RenderTexture active
        {
            get { return s_active; }
            set { s_active = value; }
        }

        public int depth
        {
            get { return m_depth; }
            set { m_depth = value; }
        }

        public bool autoGenerateMips
        {
            get { return m_autoGenerateMips; }
            set { m_autoGenerateMips = value; }
        }

        /// <summary>
        /// Create only marks the texture as created and always returns true. Unity allocates the
        /// GPU resource there, which can fail and return false.
        /// </summary>
        public bool Create()
        {
            m_created = true;
            return true;
        }

        public bool IsCreated()
        {
            return m_created;
        }

        /// <summary>
        /// Release only clears that mark; Unity frees the texture's GPU memory.
        /// </summary>
        public void Release()
        {
            m_created = false;
        }

        internal static void HostReset()
        {
            s_active = null;
        }
    }
}
