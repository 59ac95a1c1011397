// Stand-in for UnityEngine.ParticleCollisionEvent (Unity engine, not available here): one particle hit, read through
// ParticleSystem.GetCollisionEvents in OnParticleCollision.
namespace UnityEngine
{
    public struct ParticleCollisionEvent
    {
        private Vector3 m_Intersection;
        private Vector3 m_Normal;
        private Vector3 m_Velocity;
        private Component m_ColliderComponent;

        internal ParticleCollisionEvent(Vector3 intersection, Vector3 normal, Vector3 velocity, Component colliderComponent)
        {
            m_Intersection = intersection;
            m_Normal = normal;
            m_Velocity = velocity;
            m_ColliderComponent = colliderComponent;
        }

        public Vector3 intersection { get { return m_Intersection; } }

        public Vector3 normal { get { return m_Normal; } }

        public Vector3 velocity { get { return m_Velocity; } }

        public Component colliderComponent { get { return m_ColliderComponent; } }
    }
}
