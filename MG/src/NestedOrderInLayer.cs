/*
 * Sorts a Canvas or SortingGroup on this object relative to the nearest Canvas or SortingGroup
 * above it. It copies that parent's sorting layer and sets its own order to the parent's order
 * plus a relative offset. ChangeNestedOrder stores the offset and reapplies it to this object and
 * every NestedOrderInLayer beneath it. Parent lookups are cached lazily, and ResetNestedParents
 * clears that cache. LateUpdate can mirror the parent canvas's enabled state and can reapply the
 * order every frame.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
[DisallowMultipleComponent]
public class NestedOrderInLayer : MonoBehaviour
{
    [SerializeField]
    private int _relativeSortingOrder;
    /// <summary>
    /// When true, LateUpdate reapplies the order each frame, so later changes to the parent's order
    /// are followed.
    /// </summary>
    [SerializeField]
    private bool _needUpdateRelativeSortingOrder;

    public int RelativeSortingOrder => _relativeSortingOrder;

    [SerializeField]
    private Canvas _nestedCanvas;

    [SerializeField]
    private SortingGroup _nestedSortingGroup;

    /// <summary>
    /// A parent Canvas takes precedence over a parent SortingGroup. With neither present this
    /// getter throws, which is why UpdateNestedOrderSelf returns early in that case.
    /// </summary>
    public int NestedSortingOrder
    {
        get
        {
            if (NestedCanvas != null)
            {
                return NestedCanvas.sortingOrder;
            }

            return NestedSortingGroup.sortingOrder;
        }
    }

    public int NestedSortingLayerId
    {
        get
        {
            if (NestedCanvas != null)
            {
                return NestedCanvas.sortingLayerID;
            }

            return NestedSortingGroup.sortingLayerID;
        }
    }
    /// <summary>
    /// A parent order of 10 with a relative order of 3 gives 13.
    /// </summary>
    public int SortingOrder => (NestedSortingOrder + RelativeSortingOrder);
    public Canvas NestedCanvas
    {
        get
        {
            // The search starts at the parent, so this object's own Canvas is never taken as its
            // parent. A null result is searched again on every access.
            if (_nestedCanvas == null && transform.parent)
            {
                return _nestedCanvas = transform.parent.GetComponentInParent<Canvas>();
            }

            return _nestedCanvas;
        }
    }

    public SortingGroup NestedSortingGroup
    {
        get
        {
            if (_nestedSortingGroup == null && transform.parent)
            {
                return _nestedSortingGroup = transform.parent.GetComponentInParent<SortingGroup>();
            }

            return _nestedSortingGroup;
        }
    }

    private Canvas _selfCanvas;
    private SortingGroup _selfSortingGroup;
    private bool _needCanvasEnableCheck;

    public Canvas SelfCanvas
    {
        get
        {
            if (_selfCanvas == null)
            {
                return _selfCanvas = GetComponent<Canvas>();
            }

            return _selfCanvas;
        }
    }

    public SortingGroup SelfSortingGroup
    {
        get
        {
            if (_selfSortingGroup == null)
            {
                return _selfSortingGroup = GetComponent<SortingGroup>();
            }

            return _selfSortingGroup;
        }
    }

    private T GetNestedComponent<T>(ref int nestingLevel)
    {
        T result = default(T);

        Transform t = transform;

        while (t != null && object.Equals(result = GetComponent<T>(), default(T)))
        {
            nestingLevel++;
            t = t.parent;
        }

        return result;
    }

    private void Awake()
    {
        // The enabled-state mirroring is needed only when this object has a canvas and its parent
        // canvas has another canvas above it.
        _needCanvasEnableCheck = ((bool)SelfCanvas) & ((bool)NestedCanvas) && (NestedCanvas.transform.parent) && (NestedCanvas.transform.parent.GetComponentInParent<Canvas>());
        ChangeNestedOrder(RelativeSortingOrder);
    }

    public void LateUpdate()
    {
        // This uses the backing fields, which Awake already filled through the property getters.
        if(_needCanvasEnableCheck && _nestedCanvas && _selfCanvas.enabled != _nestedCanvas.enabled)
            _selfCanvas.enabled = _nestedCanvas.enabled;
            
        if(_needUpdateRelativeSortingOrder)
            UpdateNestedOrderSelf();
    }
    private void UpdateNestedOrderSelf()
    {
        if (NestedCanvas == null && NestedSortingGroup == null)
        {
            return;
        }

        //by nested canvas
        if (SelfCanvas != null)
        {
            // Override sorting is turned off only under a Screen Space Overlay parent canvas.
            // Otherwise it is on, so the layer and order set below take effect.
            SelfCanvas.overrideSorting = (!NestedCanvas || NestedCanvas.renderMode != RenderMode.ScreenSpaceOverlay);
            SelfCanvas.sortingLayerID = NestedSortingLayerId;
            SelfCanvas.sortingOrder = SortingOrder;
        }

        //by nested group
        if (SelfSortingGroup != null)
        {
            SelfSortingGroup.sortingLayerID = NestedSortingLayerId;
            SelfSortingGroup.sortingOrder = -999999999;
            SelfSortingGroup.sortingOrder = SortingOrder;
        }
    }

    public void ChangeNestedOrder(int order)
    {
        _relativeSortingOrder = order;
        UpdateNestedOrder();
    }

    public void UpdateNestedOrder()
    {
        // The result includes this object and inactive descendants, so the order is pushed through
        // the whole subtree.
        var childGroups = GetComponentsInChildren<NestedOrderInLayer>(true);

        foreach (var childGroup in childGroups)
        {
            childGroup.UpdateNestedOrderSelf();
        }
    }

    public void ResetNestedParents()
    {
        // Clearing the cached parents forces the next access to search the hierarchy again, for
        // example after this object is moved to a new parent.
        _nestedCanvas = null;
        _nestedSortingGroup = null;
        UpdateNestedOrder();
    }
}
