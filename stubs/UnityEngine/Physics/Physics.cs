// Stand-in for UnityEngine.Physics (Unity engine, not available here): gravity, ignored collider pairs and the scene
// queries (Raycast, RaycastAll, SphereCast, OverlapSphere). Every collider is tested as its world axis-aligned box
// (Collider.bounds); hits are nearest first, respect the layer mask, skip disabled colliders, inactive objects and colliders
// that the ray starts inside (as Unity), and include triggers (Unity's default). The rigidbody step is in PhysicsWorld.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Answers Unity-style scene queries by testing each live collider's world axis-aligned box,
    /// unlike Unity, which tests each collider's real shape. Raycast and SphereCast go through
    /// Cast, and RaycastAll goes through CastAll; both run TestCollider and RayBox on every live
    /// collider, and SphereCast grows each box by the radius. OverlapSphere compares the radius
    /// with the closest point of each box. Gravity and the ignored pairs are static state, which
    /// ResetState restores.
    /// </summary>
    public class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        internal static readonly Vector3 kDefaultGravity = new Vector3(0f, -9.81f, 0f);

        private static Vector3 s_gravity = kDefaultGravity;

        // Pairs made by IgnoreCollision (both orders stored).
        private static readonly HashSet<(Collider, Collider)> s_ignoredPairs = new HashSet<(Collider, Collider)>();

        public static Vector3 gravity { get { return s_gravity; } set { s_gravity = value; } }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (ReferenceEquals(collider1, null) || ReferenceEquals(collider2, null)) return;
            (Collider, Collider) ab = (collider1, collider2);
            (Collider, Collider) ba = (collider2, collider1);
            if (ignore)
            {
                s_ignoredPairs.Add(ab);
                s_ignoredPairs.Add(ba);
            }
            else
            {
                s_ignoredPairs.Remove(ab);
                s_ignoredPairs.Remove(ba);
            }
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return s_ignoredPairs.Count > 0 && s_ignoredPairs.Contains((collider1, collider2));
        }

        // ---- Raycast ----

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction, 0f, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Cast(ray.origin, ray.direction, 0f, float.PositiveInfinity, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, 0f, maxDistance, layerMask, out hit);
        }

        public static bool Raycast(Ray ray, float maxDistance)
        {
            RaycastHit hit;
            return Cast(ray.origin, ray.direction, 0f, maxDistance, DefaultRaycastLayers, out hit);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, 0f, maxDistance, layerMask, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(origin, direction, 0f, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            RaycastHit hit;
            return Cast(origin, direction, 0f, maxDistance, layerMask, out hit);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            // Hits come back nearest first in this stub, unlike Unity, whose RaycastAll returns
            // them in no set order.
            List<RaycastHit> hits = CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask);
            return hits.ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return RaycastAll(ray, maxDistance, DefaultRaycastLayers);
        }

        public static RaycastHit[] RaycastAll(Ray ray)
        {
            return RaycastAll(ray, float.PositiveInfinity, DefaultRaycastLayers);
        }

        // ---- SphereCast / OverlapSphere ----

        /// <summary>Ray against every box grown by the radius; the hit point is the nearest point of the hit box.</summary>
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, layerMask, out hitInfo);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance)
        {
            return Cast(ray.origin, ray.direction, radius, maxDistance, DefaultRaycastLayers, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            List<Collider> result = new List<Collider>();
            List<Collider> live = Collider.LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider c = live[i];
                if (!InMask(c, layerMask)) continue;
                Vector3 min, max;
                c.GetWorldBox(out min, out max);
                // A collider counts when its box comes within the radius, so a sphere or mesh
                // collider can match here where Unity, testing the real shape, would not.
                Vector3 closest = Vector3.Min(Vector3.Max(position, min), max);
                if ((closest - position).sqrMagnitude <= radius * radius) result.Add(c);
            }
            return result.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius)
        {
            return OverlapSphere(position, radius, AllLayers);
        }

        // ---- shared box tests (also used by the rigidbody step and the particles) ----

        internal static bool InMask(Collider c, int layerMask)
        {
            int layer = c.gameObject.layer;
            return layer >= 0 && layer < 32 && (layerMask & (1 << layer)) != 0;
        }

        /// <summary>
        /// Slab test of the ray origin + t * dir (dir normalised) against the box. tEnter is the entry distance (negative when
        /// the origin is inside), axis the entered face's axis (-1 when inside on every axis).
        /// </summary>
        internal static bool RayBox(Vector3 origin, Vector3 dir, Vector3 min, Vector3 max, out float tEnter, out float tExit, out int axis)
        {
            tEnter = float.NegativeInfinity;
            tExit = float.PositiveInfinity;
            axis = -1;
            for (int a = 0; a < 3; a++)
            {
                float o = origin[a];
                float d = dir[a];
                if (System.Math.Abs(d) < 1e-12f)
                {
                    if (o < min[a] || o > max[a]) return false;
                    continue;
                }
                float t1 = (min[a] - o) / d;
                float t2 = (max[a] - o) / d;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tEnter) { tEnter = t1; axis = a; }
                if (t2 < tExit) tExit = t2;
                if (tEnter > tExit) return false;
            }
            return tExit >= 0f;
        }

        internal static Vector3 AxisNormal(int axis, float dirComponent)
        {
            Vector3 n = new Vector3(0f, 0f, 0f);
            if (axis >= 0) n[axis] = dirComponent > 0f ? -1f : 1f;
            return n;
        }

        private static bool TestCollider(Collider c, Vector3 origin, Vector3 dir, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 min, max;
            c.GetWorldBox(out min, out max);
            Vector3 grow = new Vector3(radius, radius, radius);
            float tEnter, tExit;
            int axis;
            if (!RayBox(origin, dir, min - grow, max + grow, out tEnter, out tExit, out axis)) return false;
            if (tEnter < 0f || axis < 0) return false; // starts inside: not hit, as Unity
            if (tEnter > maxDistance) return false;
            // The normal is always an axis of the box face that was entered, so sloped or curved
            // colliders give box normals here, unlike Unity, which returns the true surface
            // normal.
            Vector3 normal = AxisNormal(axis, dir[axis]);
            if (c.m_hostSurfaceNormal != Vector3.zero && normal != c.m_hostSurfaceNormal) return false; // a room surface from behind
            Vector3 center = origin + dir * tEnter;
            Vector3 point = radius > 0f ? Vector3.Min(Vector3.Max(center, min), max) : center;
            if (radius <= 0f) point[axis] = normal[axis] > 0f ? max[axis] : min[axis];
            hit = new RaycastHit(point, normal, tEnter, c);
            return true;
        }

        private static bool Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return false;
            bool found = false;
            float best = float.PositiveInfinity;
            List<Collider> live = Collider.LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider c = live[i];
                if (!InMask(c, layerMask)) continue;
                RaycastHit hit;
                if (!TestCollider(c, origin, dir, radius, maxDistance, out hit)) continue;
                if (hit.distance < best)
                {
                    best = hit.distance;
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }

        private static List<RaycastHit> CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Vector3 dir = direction.normalized;
            if (dir.sqrMagnitude == 0f) return hits;
            List<Collider> live = Collider.LiveColliders();
            for (int i = 0; i < live.Count; i++)
            {
                Collider c = live[i];
                if (!InMask(c, layerMask)) continue;
                RaycastHit hit;
                if (TestCollider(c, origin, dir, radius, maxDistance, out hit)) hits.Add(hit);
            }
            // Stable nearest-first order.
            List<RaycastHit> sorted = new List<RaycastHit>(hits.Count);
            for (int i = 0; i < hits.Count; i++)
            {
                int at = sorted.Count;
                while (at > 0 && sorted[at - 1].distance > hits[i].distance) at--;
                sorted.Insert(at, hits[i]);
            }
            return sorted;
        }

        internal static void ResetState()
        {
            s_gravity = kDefaultGravity;
            s_ignoredPairs.Clear();
        }
    }
}
