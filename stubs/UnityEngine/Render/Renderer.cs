// Stand-in for UnityEngine.Renderer (Unity engine, not available here): draws nothing; holds enabled and the materials
// (getting .material makes this renderer's own copy, as Unity does); bounds are the world box of the object's unit cube
// (or of its MeshFilter's mesh) at the transform's position, rotation and scale.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Hands out materials through OwnMaterial, which replaces a slot with a copy marked with this
    /// renderer as owner, so later reads of material or materials return that same copy instead of
    /// copying again.
    /// </summary>
    public class Renderer : Component
    {
        private bool m_enabled = true;
        private Material[] m_sharedMaterials = new Material[1];

        public bool enabled
        {
            get { return m_enabled; }
            set { m_enabled = value; }
        }

        public bool isVisible
        {
            // Unity's isVisible is true only while some camera sees the renderer; here it follows
            // enabled and the object's active state alone.
            get { return m_enabled && gameObject.activeInHierarchy; }
        }

        public Material sharedMaterial
        {
            get { return m_sharedMaterials.Length > 0 ? m_sharedMaterials[0] : null; }
            set
            {
                if (m_sharedMaterials.Length == 0)
                {
                    m_sharedMaterials = new Material[1];
                }
                m_sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_sharedMaterials.Clone(); }
            set { m_sharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material material
        {
            get
            {
                if (m_sharedMaterials.Length == 0)
                {
                    m_sharedMaterials = new Material[1];
                }
                return OwnMaterial(0);
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                if (m_sharedMaterials.Length == 0)
                {
                    m_sharedMaterials = new Material[1];
                }
                for (int i = 0; i < m_sharedMaterials.Length; i++)
                {
                    OwnMaterial(i);
                }
                return (Material[])m_sharedMaterials.Clone();
            }
            set { sharedMaterials = value; }
        }

        // The material in slot i, copied first unless this renderer already owns it.
        private Material OwnMaterial(int i)
        {
            Material m = m_sharedMaterials[i];
            if (ReferenceEquals(m, null))
            {
                m = new Material("Default-Material");
                m.m_instanceOwner = this;
                m_sharedMaterials[i] = m;
            }
            else if (!ReferenceEquals(m.m_instanceOwner, this))
            {
                m = new Material(m);
                m.name = m_sharedMaterials[i].name + " (Instance)";
                m.m_instanceOwner = this;
                m_sharedMaterials[i] = m;
            }
            return m;
        }

        public Bounds bounds
        {
            get
            {
                Vector3 localCenter = Vector3.zero;
                Vector3 localExtents = new Vector3(0.5f, 0.5f, 0.5f);
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null && filter.sharedMesh.vertexCount > 0)
                {
                    Bounds meshBounds = filter.sharedMesh.bounds;
                    localCenter = meshBounds.center;
                    localExtents = meshBounds.extents;
                }
                Transform t = transform;
                Bounds result = new Bounds(t.TransformPoint(localCenter), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3(
                        localCenter.x + ((i & 1) != 0 ? localExtents.x : -localExtents.x),
                        localCenter.y + ((i & 2) != 0 ? localExtents.y : -localExtents.y),
                        localCenter.z + ((i & 4) != 0 ? localExtents.z : -localExtents.z));
                    result.Encapsulate(t.TransformPoint(corner));
                }
                return result;
            }
        }
    }
}
