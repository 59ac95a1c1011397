// Stand-in for UnityEngine.Events.UnityEvent (Unity engine, not available here): calls its listeners in the order they
// were added. The listeners are kept in a plain List field, so Instantiate copies them and re-binds them to the clone.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [System.Serializable]
    public class UnityEvent : UnityEventBase
    {
        public List<UnityAction> m_listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction call)
        {
            m_listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke()
        {
            UnityAction[] calls = m_listeners.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                if (calls[i] != null)
                {
                    calls[i]();
                }
            }
        }
    }
}
