// Stand-in for UnityEngine.Collision (Unity engine, not available here): what OnCollisionEnter receives, describing the
// other side of the contact. gameObject/transform are the other rigidbody's when it has one, else the other collider's (as Unity).
namespace UnityEngine
{
    public class Collision
    {
        internal Collider m_Collider;
        internal Rigidbody m_Rigidbody;
        internal ContactPoint[] m_Contacts;
        internal Vector3 m_RelativeVelocity;

        public Collider collider { get { return m_Collider; } }

        public Rigidbody rigidbody { get { return m_Rigidbody; } }

        /// <summary>
        /// Shared stored array; Unity returns a fresh copy each read.
        /// </summary>
        public ContactPoint[] contacts { get { return m_Contacts; } }

        public Vector3 relativeVelocity { get { return m_RelativeVelocity; } }

        public GameObject gameObject
        {
            get { return m_Rigidbody != null ? m_Rigidbody.gameObject : (m_Collider != null ? m_Collider.gameObject : null); }
        }

        public Transform transform
        {
            get { return m_Rigidbody != null ? m_Rigidbody.transform : (m_Collider != null ? m_Collider.transform : null); }
        }
    }
}
