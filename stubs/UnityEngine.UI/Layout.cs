// Stand-in for Unity's uGUI package (UnityEngine.UI layout, scrolling, masking); not Unity's code. Only the horizontal layout group lays out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float _spacing;
        public float spacing { get => _spacing; set => _spacing = value; }
    }

    /// <summary>
    /// Lays its active children out in a row from its left edge, each at its own size, spacing apart, their tops at its top (upper-left
    /// alignment, no padding, child sizes left alone); once a frame, after the updates.
    /// </summary>
    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        void LateUpdate()
        {
            if (!(transform is RectTransform rect)) return;
            var area = rect.rect;
            var x = area.xMin;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeSelf || !(child is RectTransform item)) continue;
                var size = item.rect.size;
                item.localPosition = new Vector3(x + size.x * item.pivot.x, area.yMax - size.y * (1 - item.pivot.y), item.localPosition.z);
                x += size.x + spacing;
            }
        }
    }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
    public class GridLayoutGroup : LayoutGroup { }

    public class ScrollRect : UIBehaviour
    {
        [SerializeField] RectTransform _content;
        [SerializeField] RectTransform _viewport;
        public RectTransform content { get => _content; set => _content = value; }
        public RectTransform viewport { get => _viewport; set => _viewport = value; }
    }

    public class RectMask2D : UIBehaviour
    {
        [SerializeField] Vector4 _padding;
        public Vector4 padding { get => _padding; set => _padding = value; }
    }
}
