// Stand-in for UnityEngine.Material (Unity engine, not available here): no shading; a named bag of shader properties
// (floats, colors, vectors, matrices, textures) that keeps what is set and gives it back.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps one dictionary per property kind, with each getter falling back to a fixed default for
    /// a name never set, and the copy constructor duplicates every dictionary so that a Renderer's
    /// instance can be changed apart from its source.
    /// </summary>
    public class Material : Object
    {
        private Shader m_shader;
        private int m_renderQueue = -1;
        private Dictionary<string, float> m_floats = new Dictionary<string, float>();
        private Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        private Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();
        private Dictionary<string, Matrix4x4> m_matrices = new Dictionary<string, Matrix4x4>();
        private Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        // The renderer whose own copy this is (Renderer.material copies a material that it does not own).
        internal Renderer m_instanceOwner;

        /// <summary>Host-facing: a blank material with a name.</summary>
        public Material(string name)
        {
            this.name = name;
        }

        public Material(Shader shader)
        {
            m_shader = shader;
            name = shader != null ? shader.name : "Material";
        }

        public Material(Material source)
        {
            name = source.name;
            m_shader = source.m_shader;
            m_renderQueue = source.m_renderQueue;
            m_floats = new Dictionary<string, float>(source.m_floats);
            m_colors = new Dictionary<string, Color>(source.m_colors);
            m_vectors = new Dictionary<string, Vector4>(source.m_vectors);
            m_matrices = new Dictionary<string, Matrix4x4>(source.m_matrices);
            m_textures = new Dictionary<string, Texture>(source.m_textures);
        }

        public Shader shader
        {
            get { return m_shader; }
            set { m_shader = value; }
        }

        public int renderQueue
        {
            // Returns -1 until set, unlike Unity, whose getter gives the shader's queue while no
            // override is set.
            get { return m_renderQueue; }
            set { m_renderQueue = value; }
        }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        /// <summary>True for a property that has been set, and for _Color and _MainTex, which every blank material has.</summary>
        public bool HasProperty(string propertyName)
        {
            // Unity answers this from the properties the shader declares, not from what has been
            // set.
            return propertyName == "_Color" || propertyName == "_MainTex" || m_floats.ContainsKey(propertyName) ||
                m_colors.ContainsKey(propertyName) || m_vectors.ContainsKey(propertyName) ||
                m_matrices.ContainsKey(propertyName) || m_textures.ContainsKey(propertyName);
        }

        public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }

        public float GetFloat(string propertyName)
        {
            float value;
            return m_floats.TryGetValue(propertyName, out value) ? value : 0f;
        }

        public void SetInt(string propertyName, int value) { SetFloat(propertyName, value); }

        public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }

        public void SetColor(string propertyName, Color value) { m_colors[propertyName] = value; }

        public Color GetColor(string propertyName)
        {
            Color value;
            return m_colors.TryGetValue(propertyName, out value) ? value : Color.white;
        }

        public void SetVector(string propertyName, Vector4 value) { m_vectors[propertyName] = value; }

        public Vector4 GetVector(string propertyName)
        {
            Vector4 value;
            return m_vectors.TryGetValue(propertyName, out value) ? value : Vector4.zero;
        }

        public void SetMatrix(string propertyName, Matrix4x4 value) { m_matrices[propertyName] = value; }

        public Matrix4x4 GetMatrix(string propertyName)
        {
            Matrix4x4 value;
            return m_matrices.TryGetValue(propertyName, out value) ? value : Matrix4x4.identity;
        }

        public void SetTexture(string propertyName, Texture value) { m_textures[propertyName] = value; }

        public Texture GetTexture(string propertyName)
        {
            Texture value;
            return m_textures.TryGetValue(propertyName, out value) ? value : null;
        }

        /// <summary>Draws nothing; says the pass is ready.</summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
