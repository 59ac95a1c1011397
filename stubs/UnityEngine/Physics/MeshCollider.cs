// Stand-in for UnityEngine.MeshCollider (Unity engine, not available here): the collider is the local bounding box of
// its sharedMesh's vertices (taken when sharedMesh is set), or a unit box without a mesh. `convex` is data only.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        private Mesh m_sharedMesh;
        private bool m_convex;
        private bool m_hasMeshBox;
        private Vector3 m_meshMin;
        private Vector3 m_meshMax;

        public Mesh sharedMesh
        {
            get { return m_sharedMesh; }
            set
            {
                m_sharedMesh = value;
                m_hasMeshBox = false;
                if (value == null) return;
                Vector3[] vertices = value.vertices;
                if (vertices == null || vertices.Length == 0) return;
                Vector3 min = vertices[0];
                Vector3 max = vertices[0];
                for (int i = 1; i < vertices.Length; i++)
                {
                    min = Vector3.Min(min, vertices[i]);
                    max = Vector3.Max(max, vertices[i]);
                }
                m_meshMin = min;
                m_meshMax = max;
                m_hasMeshBox = true;
            }
        }

        public bool convex { get { return m_convex; } set { m_convex = value; } }

        internal override void GetLocalBox(out Vector3 min, out Vector3 max)
        {
            if (m_hasMeshBox)
            {
                min = m_meshMin;
                max = m_meshMax;
                return;
            }
            base.GetLocalBox(out min, out max);
        }
    }
}
