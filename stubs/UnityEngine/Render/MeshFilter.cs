// Stand-in for UnityEngine.MeshFilter (Unity engine, not available here): holds the mesh (mesh and sharedMesh are the same).
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        private Mesh m_mesh;

        public Mesh mesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }

        public Mesh sharedMesh
        {
            get { return m_mesh; }
            set { m_mesh = value; }
        }
    }
}
