// Stand-in for Unity's uGUI package (UnityEngine.UI layout, scrolling, masking); not Unity's code. No layout is computed.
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

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup { }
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
