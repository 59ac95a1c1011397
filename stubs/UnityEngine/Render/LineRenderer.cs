// Stand-in for UnityEngine.LineRenderer (Unity engine, not available here): draws nothing; keeps its positions and widths.
namespace UnityEngine
{
    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];
        private float m_startWidth = 1f;
        private float m_endWidth = 1f;
        private bool m_useWorldSpace = true;

        public int numPositions
        {
            get { return m_positions.Length; }
            set
            {
                Vector3[] positions = new Vector3[Mathf.Max(0, value)];
                for (int i = 0; i < positions.Length && i < m_positions.Length; i++)
                {
                    positions[i] = m_positions[i];
                }
                m_positions = positions;
            }
        }

        public int positionCount
        {
            get { return numPositions; }
            set { numPositions = value; }
        }

        public float startWidth
        {
            get { return m_startWidth; }
            set { m_startWidth = value; }
        }

        public float endWidth
        {
            get { return m_endWidth; }
            set { m_endWidth = value; }
        }

        public bool useWorldSpace
        {
            get { return m_useWorldSpace; }
            set { m_useWorldSpace = value; }
        }

        public void SetPosition(int index, Vector3 position)
        {
            if (index >= 0 && index < m_positions.Length)
            {
                m_positions[index] = position;
            }
            else
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
            }
        }

        public Vector3 GetPosition(int index)
        {
            return index >= 0 && index < m_positions.Length ? m_positions[index] : Vector3.zero;
        }

        public void SetPositions(Vector3[] positions)
        {
            for (int i = 0; i < positions.Length && i < m_positions.Length; i++)
            {
                m_positions[i] = positions[i];
            }
        }
    }
}
