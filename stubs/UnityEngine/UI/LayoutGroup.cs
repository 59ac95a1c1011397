// Stand-in for UnityEngine.UI.LayoutGroup (Unity engine, not available here): base of the layouts; it lays out its
// active children in LateUpdate (Unity does so before drawing).
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class LayoutGroup : UIBehaviour
    {
        public abstract void SetLayoutHorizontal();

        public abstract void SetLayoutVertical();

        protected virtual void LateUpdate()
        {
            SetLayoutHorizontal();
            SetLayoutVertical();
        }
    }
}
