// Stand-in for UnityEngine.UI.GridLayoutGroup (Unity engine, not available here): cells of cellSize with spacing, filled
// row by row; the block of cells is centred on the group's pivot (its local origin), each active child's localPosition
// set to its cell's centre and its sizeDelta to cellSize. Columns: constraintCount (FixedColumnCount), enough for
// constraintCount rows (FixedRowCount), or as many as fit the group's width (Flexible).
namespace UnityEngine.UI
{
    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible = 0,
            FixedColumnCount = 1,
            FixedRowCount = 2
        }

        private Vector2 m_cellSize = new Vector2(100f, 100f);
        private Vector2 m_spacing = Vector2.zero;
        private Constraint m_constraint = Constraint.Flexible;
        private int m_constraintCount = 2;

        public Vector2 cellSize
        {
            get { return m_cellSize; }
            set { m_cellSize = value; }
        }

        public Vector2 spacing
        {
            get { return m_spacing; }
            set { m_spacing = value; }
        }

        public Constraint constraint
        {
            get { return m_constraint; }
            set { m_constraint = value; }
        }

        public int constraintCount
        {
            get { return m_constraintCount; }
            set { m_constraintCount = Mathf.Max(1, value); }
        }

        public override void SetLayoutHorizontal()
        {
            Transform group = transform;
            int count = 0;
            // A child with a plain Transform is counted and moved here too, while Unity's layout
            // groups take only children that are RectTransforms.
            for (int i = 0; i < group.childCount; i++)
            {
                if (group.GetChild(i).gameObject.activeSelf)
                {
                    count++;
                }
            }
            if (count == 0)
            {
                return;
            }

            float stepX = m_cellSize.x + m_spacing.x;
            float stepY = m_cellSize.y + m_spacing.y;
            int columns;
            if (m_constraint == Constraint.FixedColumnCount)
            {
                columns = m_constraintCount;
            }
            else if (m_constraint == Constraint.FixedRowCount)
            {
                columns = Mathf.CeilToInt(count / (float)m_constraintCount - 0.001f);
            }
            else
            {
                RectTransform rect = group as RectTransform;
                float width = rect != null ? rect.sizeDelta.x : 0f;
                columns = stepX > 0f ? Mathf.FloorToInt((width + m_spacing.x + 0.001f) / stepX) : count;
            }
            columns = Mathf.Clamp(columns, 1, count);
            int rows = Mathf.CeilToInt(count / (float)columns - 0.001f);

            int index = 0;
            for (int i = 0; i < group.childCount; i++)
            {
                Transform child = group.GetChild(i);
                if (!child.gameObject.activeSelf)
                {
                    continue;
                }
                int column = index % columns;
                int row = index / columns;
                index++;
                float x = (column - (columns - 1) * 0.5f) * stepX;
                float y = ((rows - 1) * 0.5f - row) * stepY;
                Vector3 local = child.localPosition;
                if (local.x != x || local.y != y)
                {
                    child.localPosition = new Vector3(x, y, local.z);
                }
                RectTransform childRect = child as RectTransform;
                if (childRect != null && childRect.sizeDelta != m_cellSize)
                {
                    childRect.sizeDelta = m_cellSize;
                }
            }
        }

        /// <summary>
        /// Empty in this stub, because SetLayoutHorizontal already places and sizes the children on
        /// both axes. Unity's GridLayoutGroup sizes the cells in SetLayoutHorizontal and sets their
        /// positions on both axes here.
        /// </summary>
        public override void SetLayoutVertical()
        {
        }
    }
}
