// Stand-in for UnityEngine.BoxCollider (Unity engine, not available here): a box of `size` around `center`, in local space.
namespace UnityEngine
{
    public class BoxCollider : Collider
    {
        private Vector3 m_center = new Vector3(0f, 0f, 0f);
        private Vector3 m_size = new Vector3(1f, 1f, 1f);

        public Vector3 center { get { return m_center; } set { m_center = value; } }

        public Vector3 size { get { return m_size; } set { m_size = value; } }

        internal override void GetLocalBox(out Vector3 min, out Vector3 max)
        {
            Vector3 half = m_size * 0.5f;
            min = m_center - half;
            max = m_center + half;
        }
    }
}
