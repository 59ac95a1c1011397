// Stand-in for UnityEngine.Events.UnityEvent<T0> (Unity engine, not available here; abstract there, not here): calls its
// one-argument listeners in the order they were added. The listeners are kept in a plain List field, so Instantiate
// copies them and re-binds them to the clone.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    [System.Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public List<UnityAction<T0>> m_listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call)
        {
            m_listeners.Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            m_listeners.Remove(call);
        }

        public override void RemoveAllListeners()
        {
            m_listeners.Clear();
        }

        public void Invoke(T0 arg0)
        {
            UnityAction<T0>[] calls = m_listeners.ToArray();
            for (int i = 0; i < calls.Length; i++)
            {
                if (calls[i] != null)
                {
                    calls[i](arg0);
                }
            }
        }
    }
}
