// Stand-in for UnityEngine.EventSystems.IDragHandler (Unity engine, not available here).
namespace UnityEngine.EventSystems
{
    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }
}
