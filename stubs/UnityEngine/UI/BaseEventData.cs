// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity engine, not available here): event data of an EventSystem
// (which may be null).
namespace UnityEngine.EventSystems
{
    public class BaseEventData : AbstractEventData
    {
        private EventSystem m_eventSystem;

        public BaseEventData(EventSystem eventSystem)
        {
            m_eventSystem = eventSystem;
        }

        public EventSystem eventSystem
        {
            get { return m_eventSystem; }
        }
    }
}
