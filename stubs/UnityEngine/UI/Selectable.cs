// Stand-in for UnityEngine.UI.Selectable (Unity engine, not available here): base of the input widgets; interactable.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        private bool m_interactable = true;

        public bool interactable
        {
            get { return m_interactable; }
            set { m_interactable = value; }
        }

        public virtual bool IsInteractable()
        {
            return m_interactable;
        }
    }
}
