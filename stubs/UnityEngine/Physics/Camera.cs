// Stand-in for UnityEngine.Camera (Unity engine, not available here): a plain perspective camera over Screen.width x
// Screen.height pixels, pixel (0,0) bottom-left, vertical fieldOfView in degrees, looking along its transform's forward.
// main is the first active, enabled camera tagged "MainCamera". Nothing is drawn: Render() does nothing,
// cullingMask/targetTexture/depth/clear values are data only.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        internal static readonly List<Camera> s_all = new List<Camera>();

        private float m_fieldOfView = 60f;
        private float m_nearClipPlane = 0.3f;
        private float m_farClipPlane = 1000f;
        private float m_aspect = -1f;
        private int m_cullingMask = -1;
        private float m_depth;
        private RenderTexture m_targetTexture;
        private Color m_backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public Camera()
        {
            s_all.Add(this);
        }

        /// <summary>The first active, enabled camera whose GameObject is tagged "MainCamera", or null.</summary>
        public static Camera main
        {
            get
            {
                for (int i = 0; i < s_all.Count; i++)
                {
                    Camera c = s_all[i];
                    if (Collider.IsDestroyed(c))
                    {
                        s_all.RemoveAt(i);
                        i--;
                        continue;
                    }
                    GameObject go = c.gameObject;
                    if (go != null && c.enabled && go.activeInHierarchy && go.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public float fieldOfView { get { return m_fieldOfView; } set { m_fieldOfView = value; } }

        public float nearClipPlane { get { return m_nearClipPlane; } set { m_nearClipPlane = value; } }

        public float farClipPlane { get { return m_farClipPlane; } set { m_farClipPlane = value; } }

        /// <summary>Screen.width / Screen.height unless set.</summary>
        public float aspect
        {
            get { return m_aspect > 0f ? m_aspect : (Screen.height > 0 ? (float)Screen.width / Screen.height : 1f); }
            set { m_aspect = value; }
        }

        public void ResetAspect() { m_aspect = -1f; }

        public int cullingMask { get { return m_cullingMask; } set { m_cullingMask = value; } }

        public float depth { get { return m_depth; } set { m_depth = value; } }

        public Color backgroundColor { get { return m_backgroundColor; } set { m_backgroundColor = value; } }

        public RenderTexture targetTexture { get { return m_targetTexture; } set { m_targetTexture = value; } }

        /// <summary>
        /// Width and height always come from the screen here, even with targetTexture set; Unity
        /// uses the target's size and the camera's viewport rect.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }

        public int pixelHeight { get { return Screen.height; } }

        /// <summary>Does nothing: there is no renderer.</summary>
        public void Render() { }

        /// <summary>Ray from the near plane through the pixel (x, y) (z is ignored).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Transform t = transform;
            float tanHalf = (float)System.Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
            float w = Screen.width > 0 ? Screen.width : 1;
            float h = Screen.height > 0 ? Screen.height : 1;
            float nx = 2f * position.x / w - 1f;
            float ny = 2f * position.y / h - 1f;
            Vector3 local = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
            Vector3 dir = t.right * local.x + t.up * local.y + t.forward * local.z;
            Vector3 origin = t.position + dir * m_nearClipPlane;
            return new Ray(origin, dir.normalized);
        }

        /// <summary>Pixel position (x, y) of a world point, z = its depth in front of the camera in world units.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float x = Vector3.Dot(d, t.right);
            float y = Vector3.Dot(d, t.up);
            float z = Vector3.Dot(d, t.forward);
            float tanHalf = (float)System.Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
            float w = Screen.width;
            float h = Screen.height;
            if (z == 0f) z = 1e-6f;
            float nx = x / (z * tanHalf * aspect);
            float ny = y / (z * tanHalf);
            return new Vector3((nx + 1f) * 0.5f * w, (ny + 1f) * 0.5f * h, z);
        }

        /// <summary>World point at depth position.z in front of the camera, through the pixel (x, y).</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float tanHalf = (float)System.Math.Tan(m_fieldOfView * 0.5f * Mathf.Deg2Rad);
            float w = Screen.width > 0 ? Screen.width : 1;
            float h = Screen.height > 0 ? Screen.height : 1;
            float nx = 2f * position.x / w - 1f;
            float ny = 2f * position.y / h - 1f;
            float z = position.z;
            return t.position + t.right * (nx * tanHalf * aspect * z) + t.up * (ny * tanHalf * z) + t.forward * z;
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            return ScreenToWorldPoint(new Vector3(position.x * Screen.width, position.y * Screen.height, position.z));
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 s = WorldToScreenPoint(position);
            float w = Screen.width > 0 ? Screen.width : 1;
            float h = Screen.height > 0 ? Screen.height : 1;
            return new Vector3(s.x / w, s.y / h, s.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            return ScreenPointToRay(new Vector3(position.x * Screen.width, position.y * Screen.height, 0f));
        }

#pragma warning disable CA2255 // a module initializer registers the engine-loop hooks
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Register()
#pragma warning restore CA2255
        {
            EngineLoop.AddResetHook(ResetAll);
        }

        internal static void ResetAll()
        {
            s_all.Clear();
        }
    }
}
