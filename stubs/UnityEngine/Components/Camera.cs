// Stand-in for UnityEngine's Camera and the canvas components Canvas, CanvasGroup, CanvasRenderer (not Unity's code; nothing is drawn).
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    /// <summary>An orthographic camera looking along +z: the screen's height spans 2 * orthographicSize world units around its position.</summary>
    public class Camera : Behaviour
    {
        static readonly List<Camera> all = new List<Camera>();
        public float orthographicSize = 5f;
        public TransparencySortMode transparencySortMode;
        public Vector3 transparencySortAxis = Vector3.forward;

        internal override void StandInAwake() => all.Add(this);
        internal override void StandInDestroyed() => all.Remove(this);

        /// <summary>The first enabled, active camera tagged MainCamera.</summary>
        public static Camera main => all.FirstOrDefault(c => c && c.enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera"));

        float UnitsPerPixel => 2f * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3(c.x + (position.x - Screen.width / 2f) * UnitsPerPixel, c.y + (position.y - Screen.height / 2f) * UnitsPerPixel, c.z + position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var c = transform.position;
            return new Vector3((position.x - c.x) / UnitsPerPixel + Screen.width / 2f, (position.y - c.y) / UnitsPerPixel + Screen.height / 2f, position.z - c.z);
        }

        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), Vector3.forward);
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public bool overrideSorting { get; set; }
        public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public class CanvasRenderer : Component
    {
        /// <summary>The product of the alphas of the enabled canvas groups on this object and its parents, up to one that ignores parent groups.</summary>
        public float GetInheritedAlpha()
        {
            float a = 1f;
            for (var t = transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>().Where(g => g.enabled))
                {
                    a *= g.alpha;
                    if (g.ignoreParentGroups) return a;
                }
            return a;
        }
    }
}
