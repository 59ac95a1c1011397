// Stand-in for UnityEngine.Collider (Unity engine, not available here): base of the box, sphere and mesh colliders.
// Every collider is a world axis-aligned box (bounds) that the physics queries, the rigidbody step and the particles test.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        // Every collider made (AddComponent, Instantiate, prefab templates); queries skip the dead and inactive ones.
        internal static readonly List<Collider> s_all = new List<Collider>();

        private bool m_enabled = true;
        private bool m_isTrigger;

        // Host: the outward normal of the one face of a room mesh chunk (TangoDynamicMesh) that lies on the room's surface;
        // zero for a solid collider. As Unity's mesh has no back or side faces, rays hit such a chunk only through that face,
        // and a body that overlaps it leaves it only through that face (PhysicsWorld).
        internal Vector3 m_hostSurfaceNormal;

        public Collider()
        {
            s_all.Add(this);
        }

        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }

        public bool isTrigger { get { return m_isTrigger; } set { m_isTrigger = value; } }

        /// <summary>World axis-aligned bounding box of the collider, from its transform (also while disabled).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 min, max;
                GetWorldBox(out min, out max);
                Bounds b = new Bounds();
                b.SetMinMax(min, max);
                return b;
            }
        }

        /// <summary>The nearest Rigidbody on this object or a parent, or null.</summary>
        public Rigidbody attachedRigidbody { get { return gameObject == null ? null : GetComponentInParent<Rigidbody>(); } }

        /// <summary>Box in the collider's local space (before the transform); overridden by each shape.</summary>
        internal virtual void GetLocalBox(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(-0.5f, -0.5f, -0.5f);
            max = new Vector3(0.5f, 0.5f, 0.5f);
        }

        /// <summary>World axis-aligned box around the transformed local box.</summary>
        internal virtual void GetWorldBox(out Vector3 min, out Vector3 max)
        {
            Vector3 lmin, lmax;
            GetLocalBox(out lmin, out lmax);
            Transform t = transform;
            Vector3 localCenter = (lmin + lmax) * 0.5f;
            Vector3 localExt = (lmax - lmin) * 0.5f;
            Vector3 c = t.TransformPoint(localCenter);
            Vector3 ax = t.TransformVector(new Vector3(localExt.x, 0f, 0f));
            Vector3 ay = t.TransformVector(new Vector3(0f, localExt.y, 0f));
            Vector3 az = t.TransformVector(new Vector3(0f, 0f, localExt.z));
            Vector3 e = new Vector3(
                System.Math.Abs(ax.x) + System.Math.Abs(ay.x) + System.Math.Abs(az.x),
                System.Math.Abs(ax.y) + System.Math.Abs(ay.y) + System.Math.Abs(az.y),
                System.Math.Abs(ax.z) + System.Math.Abs(ay.z) + System.Math.Abs(az.z));
            min = c - e;
            max = c + e;
        }

        /// <summary>Alive, attached, enabled and on an active object: what queries and the step consider.</summary>
        internal bool IsLive
        {
            get
            {
                if (this == null) return false;
                GameObject go = gameObject;
                return go != null && m_enabled && go.activeInHierarchy;
            }
        }

        /// <summary>Live colliders, pruning destroyed ones from the registry.</summary>
        internal static List<Collider> LiveColliders()
        {
            List<Collider> live = new List<Collider>();
            for (int i = s_all.Count - 1; i >= 0; i--)
            {
                Collider c = s_all[i];
                if (IsDestroyed(c))
                {
                    s_all.RemoveAt(i);
                    continue;
                }
                if (c.IsLive) live.Add(c);
            }
            live.Reverse();
            return live;
        }

        internal static bool IsDestroyed(Object o)
        {
            return ReferenceEquals(o, null) || o == null;
        }
    }
}
