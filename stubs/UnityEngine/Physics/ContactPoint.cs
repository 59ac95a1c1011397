// Stand-in for UnityEngine.ContactPoint (Unity engine, not available here): one contact of a Collision; the normal points
// away from the other collider, toward the object that receives the Collision.
namespace UnityEngine
{
    public struct ContactPoint
    {
        internal Vector3 m_Point;
        internal Vector3 m_Normal;
        internal Collider m_ThisCollider;
        internal Collider m_OtherCollider;

        internal ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
        {
            m_Point = point;
            m_Normal = normal;
            m_ThisCollider = thisCollider;
            m_OtherCollider = otherCollider;
        }

        public Vector3 point { get { return m_Point; } }

        public Vector3 normal { get { return m_Normal; } }

        public Collider thisCollider { get { return m_ThisCollider; } }

        public Collider otherCollider { get { return m_OtherCollider; } }
    }
}
