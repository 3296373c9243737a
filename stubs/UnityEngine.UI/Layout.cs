// Stand-in for Unity's uGUI package (UnityEngine.UI layout, scrolling, masking); not Unity's code. Only rows and columns are laid out.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public static class LayoutRebuilder
    {
        /// <summary>Lays out the root's enabled layout groups now.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (var group in layoutRoot.GetComponents<LayoutGroup>())
                if (group.enabled) group.Arrange();
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        internal virtual void Arrange() { }
    }

    /// <summary>
    /// Places its active children in a row from its rect's left edge (horizontal) or in a column from its top edge (vertical), each at
    /// its own size, spacing apart, aligned to the upper left. While enabled it does so every frame, as Unity rebuilds a changed layout
    /// before drawing.
    /// </summary>
    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float _spacing;
        public float spacing { get => _spacing; set => _spacing = value; }

        protected abstract bool Vertical { get; }

        void LateUpdate() => Arrange();

        internal override void Arrange()
        {
            if (!(transform is RectTransform own)) return;
            var area = own.rect;
            float offset = 0;
            foreach (Transform child in transform)
            {
                if (!(child is RectTransform rect) || !child.gameObject.activeSelf) continue;
                var size = rect.rect.size;
                var topLeft = Vertical ? new Vector2(area.xMin, area.yMax - offset) : new Vector2(area.xMin + offset, area.yMax);
                rect.localPosition = new Vector3(topLeft.x + rect.pivot.x * size.x, topLeft.y - (1 - rect.pivot.y) * size.y, rect.localPosition.z);
                offset += (Vertical ? size.y : size.x) + _spacing;
            }
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool Vertical => false; }
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { protected override bool Vertical => true; }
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
