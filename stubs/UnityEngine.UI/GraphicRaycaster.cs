// Stand-in for Unity's uGUI raycasting (UnityEngine.UI.GraphicRaycaster); not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas => GetComponent<Canvas>();

        // A nested canvas is drawn, and hit, through its root canvas's camera.
        public override Camera eventCamera
        {
            get { var c = GetComponentsInParent<Canvas>().LastOrDefault(); return c == null || c.renderMode == RenderMode.ScreenSpaceOverlay ? null : c.worldCamera; }
        }

        /// <summary>
        /// Appends the canvas's active raycast-target Graphics whose rect contains the pointer (on the screen), topmost (last drawn) first.
        /// Rects are taken in world space, through the event camera into screen space for camera canvases (their distance from it kept).
        /// A CanvasGroup above that blocks no raycasts (up to one ignoring its parents), or an ICanvasRaycastFilter that refuses the point, drops the hit.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var own = canvas;
            var cam = eventCamera;
            var point = eventData.position;
            if (!OnScreen(point)) return;
            var graphics = GetComponentsInChildren<Graphic>();
            var corners = new Vector3[4];
            int added = 0;
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.IsActive() || g.rectTransform == null) continue;
                g.rectTransform.GetWorldCorners(corners);
                if (cam != null)
                    for (int k = 0; k < 4; k++) corners[k] = cam.WorldToScreenPoint(corners[k]);
                if (!Contains(corners, point)) continue;
                if (own != null && g.GetComponentInParent<Canvas>() != own) continue; // nested canvases cast for themselves
                if (!Accepts(g.transform, point, cam)) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, index = added++, depth = i, distance = cam != null ? corners[0].z : 0,
                    sortingOrder = own != null ? own.sortingOrder : 0, screenPosition = point
                });
            }
        }

        // Point inside the convex quad (on an edge counts); a quad of no area holds nothing.
        static bool Contains(Vector3[] c, Vector2 p)
        {
            bool pos = false, neg = false;
            for (int k = 0; k < 4; k++)
            {
                Vector3 a = c[k], b = c[(k + 1) % 4];
                float cross = (b.x - a.x) * (p.y - a.y) - (b.y - a.y) * (p.x - a.x);
                if (cross > 0) pos = true; else if (cross < 0) neg = true;
            }
            return pos != neg;
        }

        static bool Accepts(Transform t, Vector2 point, Camera cam)
        {
            bool ignoreParentGroups = false;
            for (; t != null; t = t.parent)
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Behaviour b && !b.enabled) continue;
                    if (c is CanvasGroup group && !ignoreParentGroups)
                    {
                        if (!group.blocksRaycasts) return false;
                        ignoreParentGroups = group.ignoreParentGroups;
                    }
                    if (c is ICanvasRaycastFilter filter && !filter.IsRaycastLocationValid(point, cam)) return false;
                }
            return true;
        }
    }
}
