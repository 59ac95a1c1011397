// Stand-in for UnityEngine.SphereCollider (Unity engine, not available here): a sphere of `radius` around `center`;
// queries see it as its world bounding box (radius scaled by the largest axis of lossyScale).
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        private Vector3 m_center = new Vector3(0f, 0f, 0f);
        private float m_radius = 0.5f;

        public Vector3 center { get { return m_center; } set { m_center = value; } }

        public float radius { get { return m_radius; } set { m_radius = value; } }

        internal override void GetLocalBox(out Vector3 min, out Vector3 max)
        {
            Vector3 r = new Vector3(m_radius, m_radius, m_radius);
            min = m_center - r;
            max = m_center + r;
        }

        internal override void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            Transform t = transform;
            Vector3 s = t.lossyScale;
            float scale = System.Math.Max(System.Math.Abs(s.x), System.Math.Max(System.Math.Abs(s.y), System.Math.Abs(s.z)));
            float r = m_radius * scale;
            Vector3 c = t.TransformPoint(m_center);
            Vector3 e = new Vector3(r, r, r);
            min = c - e;
            max = c + e;
        }
    }
}
