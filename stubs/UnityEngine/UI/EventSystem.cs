// Stand-in for UnityEngine.EventSystems.EventSystem (Unity engine, not available here). The game picks its UI by hand
// (GraphicRaycaster.Raycast); this only keeps Unity's drag dispatch, driven by the host: HostPointer(pressed, position)
// raycasts the graphics at a press, and once the pointer has moved pixelDragThreshold pixels sends OnBeginDrag / OnDrag /
// OnEndDrag to the first object, from the pressed graphic up its parents, that has an IDragHandler (OnBeginDrag is given
// the press position, so one move drags the whole distance).
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem s_current;

        private static bool s_pressed;
        private static PointerEventData s_pointer;
        private static GameObject s_pressedObject;

        private int m_pixelDragThreshold = 10;

        public static EventSystem current
        {
            get
            {
                if (s_current == null)
                {
                    s_current = FindObjectOfType<EventSystem>();
                }
                return s_current;
            }
            set { s_current = value; }
        }

        public int pixelDragThreshold
        {
            get { return m_pixelDragThreshold; }
            set { m_pixelDragThreshold = value; }
        }

        /// <summary>Every active raycast-target graphic under the pointer, topmost first.</summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            GraphicRaycaster.RaycastGraphics(eventData.position, null, raycastResults);
        }

        /// <summary>Host-facing: the pointer is (still) pressed or not, at a screen position in pixels. Call it at each change.</summary>
        public static void HostPointer(bool pressed, Vector2 position)
        {
            if (pressed && !s_pressed)
            {
                s_pressed = true;
                s_pointer = new PointerEventData(current);
                s_pointer.position = position;
                s_pointer.pressPosition = position;
                s_pointer.delta = Vector2.zero;
                List<RaycastResult> results = new List<RaycastResult>();
                GraphicRaycaster.RaycastGraphics(position, null, results);
                s_pressedObject = results.Count > 0 ? results[0].gameObject : null;
                if (results.Count > 0)
                {
                    s_pointer.pointerPressRaycast = results[0];
                    s_pointer.pointerCurrentRaycast = results[0];
                }
                s_pointer.pointerPress = s_pressedObject;
                s_pointer.pointerDrag = s_pressedObject != null ? GetEventHandler<IDragHandler>(s_pressedObject) : null;
                return;
            }

            if (!s_pressed)
            {
                return;
            }

            if (pressed)
            {
                Vector2 delta = position - s_pointer.position;
                s_pointer.position = position;
                s_pointer.delta = delta;
                if (s_pointer.pointerDrag == null)
                {
                    return;
                }
                if (!s_pointer.dragging)
                {
                    int threshold = current != null ? current.pixelDragThreshold : 10;
                    if ((position - s_pointer.pressPosition).sqrMagnitude < threshold * threshold)
                    {
                        return;
                    }
                    // the drag begins where the pointer was pressed, so that one host move drags the whole way
                    s_pointer.dragging = true;
                    s_pointer.position = s_pointer.pressPosition;
                    Execute<IBeginDragHandler>(s_pointer.pointerDrag, h => h.OnBeginDrag(s_pointer));
                    s_pointer.position = position;
                }
                if (delta.sqrMagnitude > 0f)
                {
                    Execute<IDragHandler>(s_pointer.pointerDrag, h => h.OnDrag(s_pointer));
                }
                return;
            }

            // released
            s_pointer.delta = position - s_pointer.position;
            s_pointer.position = position;
            if (s_pointer.dragging && s_pointer.pointerDrag != null)
            {
                Execute<IEndDragHandler>(s_pointer.pointerDrag, h => h.OnEndDrag(s_pointer));
            }
            s_pointer.dragging = false;
            s_pressed = false;
            s_pressedObject = null;
        }

        /// <summary>The first object, from <paramref name="root"/> up its parents, with an active handler of type T.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            Transform t = root != null ? root.transform : null;
            while (t != null)
            {
                T[] handlers = t.gameObject.GetComponents<T>();
                for (int i = 0; i < handlers.Length; i++)
                {
                    if (IsLive(handlers[i]))
                    {
                        return t.gameObject;
                    }
                }
                t = t.parent;
            }
            return null;
        }

        private static void Execute<T>(GameObject target, System.Action<T> call) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return;
            }
            T[] handlers = target.GetComponents<T>();
            for (int i = 0; i < handlers.Length; i++)
            {
                if (IsLive(handlers[i]))
                {
                    call(handlers[i]);
                }
            }
        }

        private static bool IsLive(object handler)
        {
            Behaviour behaviour = handler as Behaviour;
            if (behaviour != null)
            {
                return behaviour.enabled && behaviour.gameObject.activeInHierarchy;
            }
            return (handler as Object) != null;
        }

        internal static void HostReset()
        {
            s_current = null;
            s_pressed = false;
            s_pointer = null;
            s_pressedObject = null;
        }
    }
}
