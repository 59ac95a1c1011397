// Stand-in for UnityEngine.UI.Graphic (Unity engine, not available here): draws nothing; a color, a raycast-target flag
// and a material (a blank default one until set). Its screen rect, for GraphicRaycaster, is its RectTransform's; a
// graphic added to an object with a plain Transform gives it a RectTransform at Awake (Unity's RequireComponent).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private Color m_color = Color.white;
        private bool m_raycastTarget = true;
        private Material m_material;

        public virtual Color color
        {
            get { return m_color; }
            set { m_color = value; }
        }

        public virtual bool raycastTarget
        {
            get { return m_raycastTarget; }
            set { m_raycastTarget = value; }
        }

        public virtual Material material
        {
            get
            {
                if (ReferenceEquals(m_material, null))
                {
                    m_material = new Material("Default UI Material");
                }
                return m_material;
            }
            set { m_material = value; }
        }

        protected virtual void Awake()
        {
            if (!(transform is RectTransform))
            {
                gameObject.AddComponent<RectTransform>();
            }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>Fades nothing (no drawing); sets the color's alpha at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            Color c = m_color;
            c.a = alpha;
            m_color = c;
        }
    }
}
