// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine, not available here): the Animator's current state;
// every state lasts 1 second, so normalizedTime is the time spent in it.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private string m_name;
        private float m_time;
        private float m_speed;

        public AnimatorStateInfo(string name, float time, float speed)
        {
            m_name = name;
            m_time = time;
            m_speed = speed;
        }

        /// <summary>True for the state's name, alone or as "Base Layer.Name".</summary>
        public bool IsName(string name)
        {
            return name == m_name || name == "Base Layer." + m_name;
        }

        public float normalizedTime { get { return m_time; } }

        public float length { get { return 1f; } }

        public float speed { get { return m_speed; } }

        public bool loop { get { return false; } }

        public int shortNameHash { get { return Animator.StringToHash(m_name); } }

        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + m_name); } }
    }
}
