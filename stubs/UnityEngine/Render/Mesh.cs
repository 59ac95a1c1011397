// Stand-in for UnityEngine.Mesh (Unity engine, not available here): vertices, triangles, normals, uv and bounds held as
// arrays (copies in and out, as Unity); RecalculateNormals averages the face normals, RecalculateBounds boxes the vertices.
namespace UnityEngine
{
    /// <summary>
    /// Keeps each array as its own copy behind the properties, so changing an array got from a
    /// getter changes nothing until it is assigned back.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_vertices = new Vector3[0];
        private int[] m_triangles = new int[0];
        private Vector3[] m_normals = new Vector3[0];
        private Vector2[] m_uv = new Vector2[0];
        private Bounds m_bounds;

        public Mesh()
        {
            name = "";
        }

        public Vector3[] vertices
        {
            get { return (Vector3[])m_vertices.Clone(); }
            set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public int vertexCount
        {
            get { return m_vertices.Length; }
        }

        public int[] triangles
        {
            get { return (int[])m_triangles.Clone(); }
            // Assigning triangles leaves bounds as they were, unlike Unity, which recomputes them
            // here; bounds change only through RecalculateBounds, Clear or the bounds setter.
            set { m_triangles = value == null ? new int[0] : (int[])value.Clone(); }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_normals.Clone(); }
            set { m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_uv.Clone(); }
            set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public Bounds bounds
        {
            get { return m_bounds; }
            set { m_bounds = value; }
        }

        public void Clear()
        {
            m_vertices = new Vector3[0];
            m_triangles = new int[0];
            m_normals = new Vector3[0];
            m_uv = new Vector2[0];
            m_bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_vertices.Length == 0)
            {
                m_bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds b = new Bounds(m_vertices[0], Vector3.zero);
            for (int i = 1; i < m_vertices.Length; i++)
            {
                b.Encapsulate(m_vertices[i]);
            }
            m_bounds = b;
        }

        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_vertices.Length];
            for (int t = 0; t + 2 < m_triangles.Length; t += 3)
            {
                int a = m_triangles[t];
                int b = m_triangles[t + 1];
                int c = m_triangles[t + 2];
                if (a < 0 || b < 0 || c < 0 || a >= normals.Length || b >= normals.Length || c >= normals.Length)
                {
                    continue;
                }
                Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            m_normals = normals;
        }
    }
}
