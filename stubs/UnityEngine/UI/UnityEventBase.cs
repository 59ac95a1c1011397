// Stand-in for UnityEngine.Events.UnityEventBase (Unity engine, not available here): base of the events; no persistent
// (Inspector) calls exist here, only the listeners added at run time.
namespace UnityEngine.Events
{
    [System.Serializable]
    public abstract class UnityEventBase
    {
        public abstract void RemoveAllListeners();

        public int GetPersistentEventCount()
        {
            return 0;
        }
    }
}
