// Stand-in for UnityEngine.EventSystems.IEndDragHandler (Unity engine, not available here).
namespace UnityEngine.EventSystems
{
    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
