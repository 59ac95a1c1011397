// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity engine, not available here): finds the UI graphics under a screen
// point. Every graphic of the scene counts (not only this canvas's) if its object is active in the hierarchy, it is
// enabled and a raycast target, and its screen rect holds the point: the rect of size sizeDelta about the RectTransform's
// position (screen pixels), turned and scaled with it (a turned UI in portrait takes taps in its turned shape).
// Topmost first = last in draw order (depth-first order of the scene: a later sibling or a deeper child is on top; scene
// roots in the order they were made).
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            RaycastGraphics(eventData.position, this, resultAppendList);
        }

        /// <summary>Appends the graphics under <paramref name="position"/>, topmost first.</summary>
        internal static void RaycastGraphics(Vector2 position, BaseRaycaster module, List<RaycastResult> resultAppendList)
        {
            Graphic[] graphics = Object.FindObjectsOfType<Graphic>();
            List<Graphic> hits = new List<Graphic>();
            List<int[]> keys = new List<int[]>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic graphic = graphics[i];
                if (graphic == null || !graphic.enabled || !graphic.raycastTarget || !graphic.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!ScreenRectContains(graphic.transform as RectTransform, position))
                {
                    continue;
                }
                hits.Add(graphic);
                keys.Add(DrawOrderKey(graphic.transform));
            }

            int[] order = new int[hits.Count];
            for (int i = 0; i < order.Length; i++)
            {
                order[i] = i;
            }
            // topmost (greatest draw-order key) first; stable for equal keys
            System.Array.Sort(order, (a, b) =>
            {
                int c = CompareKeys(keys[b], keys[a]);
                return c != 0 ? c : a.CompareTo(b);
            });

            for (int i = 0; i < order.Length; i++)
            {
                Graphic graphic = hits[order[i]];
                RaycastResult result = new RaycastResult();
                result.gameObject = graphic.gameObject;
                result.module = module;
                result.distance = 0f;
                result.index = resultAppendList.Count;
                result.depth = order.Length - 1 - i;
                result.screenPosition = position;
                resultAppendList.Add(result);
            }
        }

        /// <summary>True if the RectTransform's screen rect holds the point (a plain Transform has no rect).</summary>
        public static bool ScreenRectContains(RectTransform rectTransform, Vector2 position)
        {
            if (rectTransform == null)
            {
                return false;
            }
            Vector3 scale = rectTransform.lossyScale;
            if (scale.x == 0f || scale.y == 0f)
            {
                // collapsed (scaled in from 0): it holds its centre only
                return position.x == rectTransform.position.x && position.y == rectTransform.position.y;
            }
            Vector3 local = rectTransform.InverseTransformPoint(new Vector3(position.x, position.y, rectTransform.position.z));
            Vector2 size = rectTransform.sizeDelta;
            return Mathf.Abs(local.x) <= Mathf.Abs(size.x) * 0.5f && Mathf.Abs(local.y) <= Mathf.Abs(size.y) * 0.5f;
        }

        // Sibling indices from the root down; first the root's place among the roots (its instance id: creation order).
        private static int[] DrawOrderKey(Transform t)
        {
            List<int> path = new List<int>();
            while (t != null)
            {
                path.Add(t.parent != null ? t.GetSiblingIndex() : t.gameObject.GetInstanceID());
                t = t.parent;
            }
            path.Reverse();
            return path.ToArray();
        }

        // Depth-first order: a parent comes before its children, an earlier sibling before a later one.
        private static int CompareKeys(int[] a, int[] b)
        {
            int n = System.Math.Min(a.Length, b.Length);
            for (int i = 0; i < n; i++)
            {
                if (a[i] != b[i])
                {
                    return a[i].CompareTo(b[i]);
                }
            }
            return a.Length.CompareTo(b.Length);
        }
    }
}
