// Stand-in for UnityEngine.EventSystems.IBeginDragHandler (Unity engine, not available here).
namespace UnityEngine.EventSystems
{
    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }
}
