// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity engine, not available here): a pointer's screen position
// (pixels), its press position, its movement since the last event, and the object being dragged.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public int pointerId { get; set; }

        public Vector2 position { get; set; }

        public Vector2 delta { get; set; }

        public Vector2 pressPosition { get; set; }

        public Vector2 scrollDelta { get; set; }

        public bool dragging { get; set; }

        public GameObject pointerDrag { get; set; }

        public GameObject pointerPress { get; set; }

        public RaycastResult pointerCurrentRaycast { get; set; }

        public RaycastResult pointerPressRaycast { get; set; }
    }
}
