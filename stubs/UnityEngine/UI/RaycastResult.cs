// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity engine, not available here): one graphic under the pointer.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        private GameObject m_GameObject;

        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public Vector2 screenPosition;

        public GameObject gameObject
        {
            get { return m_GameObject; }
            set { m_GameObject = value; }
        }

        public bool isValid
        {
            get { return module != null && m_GameObject != null; }
        }

        public void Clear()
        {
            m_GameObject = null;
            module = null;
            distance = 0f;
            index = 0f;
            depth = 0;
            screenPosition = Vector2.zero;
        }

        public override string ToString()
        {
            // Gives only the name, index and depth; Unity's version also lists the module,
            // distance, positions, normal and sorting values.
            return "Name: " + (m_GameObject != null ? m_GameObject.name : "null") + "\nindex: " + index + "\ndepth: " + depth;
        }
    }
}
