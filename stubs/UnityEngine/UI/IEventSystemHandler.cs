// Stand-in for UnityEngine.EventSystems.IEventSystemHandler (Unity engine, not available here): marker of event handlers.
namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }
}
