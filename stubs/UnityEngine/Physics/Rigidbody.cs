// Stand-in for UnityEngine.Rigidbody (Unity engine, not available here): a body that the fixed step (PhysicsWorld) moves
// by gravity, forces and drag when it is not kinematic, and stops against static colliders. Forces added with AddForce*
// wait for the next fixed step (ignored while kinematic, as Unity). Angular velocity is kept and applied as a plain
// rotation each step (inertia = mass, clamped at Unity's default maxAngularVelocity 7 rad/s). interpolation and
// collisionDetectionMode are data only.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> s_all = new List<Rigidbody>();

        private Vector3 m_velocity;
        private Vector3 m_angularVelocity;
        private bool m_isKinematic;
        private bool m_useGravity = true;
        private bool m_detectCollisions = true;
        private RigidbodyConstraints m_constraints = RigidbodyConstraints.None;
        private float m_drag;
        private float m_angularDrag = 0.05f;
        private float m_mass = 1f;
        private float m_maxAngularVelocity = 7f;
        private RigidbodyInterpolation m_interpolation = RigidbodyInterpolation.None;
        private CollisionDetectionMode m_collisionDetectionMode = CollisionDetectionMode.Discrete;

        // Waiting for the next fixed step: acceleration (times dt there) and instant velocity change, linear and angular.
        internal Vector3 m_pendingAcceleration;
        internal Vector3 m_pendingVelocityChange;
        internal Vector3 m_pendingAngularAcceleration;
        internal Vector3 m_pendingAngularVelocityChange;

        public Rigidbody()
        {
            s_all.Add(this);
        }

        public Vector3 velocity { get { return m_velocity; } set { m_velocity = value; } }

        public Vector3 angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }

        public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }

        public bool useGravity { get { return m_useGravity; } set { m_useGravity = value; } }

        public bool detectCollisions { get { return m_detectCollisions; } set { m_detectCollisions = value; } }

        public RigidbodyConstraints constraints { get { return m_constraints; } set { m_constraints = value; } }

        public float drag { get { return m_drag; } set { m_drag = value; } }

        public float angularDrag { get { return m_angularDrag; } set { m_angularDrag = value; } }

        public float mass { get { return m_mass; } set { m_mass = value > 1e-7f ? value : 1e-7f; } }

        public float maxAngularVelocity { get { return m_maxAngularVelocity; } set { m_maxAngularVelocity = value; } }

        public RigidbodyInterpolation interpolation { get { return m_interpolation; } set { m_interpolation = value; } }

        public CollisionDetectionMode collisionDetectionMode { get { return m_collisionDetectionMode; } set { m_collisionDetectionMode = value; } }

        public Vector3 position { get { return transform.position; } set { transform.position = value; } }

        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (m_isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_pendingAcceleration += force / m_mass; break;
                case ForceMode.Acceleration: m_pendingAcceleration += force; break;
                case ForceMode.Impulse: m_pendingVelocityChange += force / m_mass; break;
                case ForceMode.VelocityChange: m_pendingVelocityChange += force; break;
            }
        }

        public void AddForce(Vector3 force)
        {
            AddForce(force, ForceMode.Force);
        }

        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (m_isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: m_pendingAngularAcceleration += torque / m_mass; break;
                case ForceMode.Acceleration: m_pendingAngularAcceleration += torque; break;
                case ForceMode.Impulse: m_pendingAngularVelocityChange += torque / m_mass; break;
                case ForceMode.VelocityChange: m_pendingAngularVelocityChange += torque; break;
            }
        }

        public void AddTorque(Vector3 torque)
        {
            AddTorque(torque, ForceMode.Force);
        }

        /// <summary>The force on the body, plus the torque (position - centre) x force around the centre of its colliders.</summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            if (m_isKinematic) return;
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - PhysicsWorld.CenterOf(this), force), mode);
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position)
        {
            AddForceAtPosition(force, position, ForceMode.Force);
        }

        internal void ClearPending()
        {
            m_pendingAcceleration = new Vector3(0f, 0f, 0f);
            m_pendingVelocityChange = new Vector3(0f, 0f, 0f);
            m_pendingAngularAcceleration = new Vector3(0f, 0f, 0f);
            m_pendingAngularVelocityChange = new Vector3(0f, 0f, 0f);
        }
    }
}
