/*
 * A UI puzzle piece that adds hover highlighting, collider-shaped hit testing and drop-anywhere
 * handling to APuzzleBase dragging. It caches its Image in Init, which SetClickable and BeginDrag
 * rely on. On a wrong drop it either defers to the base coroutine or keeps the piece inside
 * _avalibleRect.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

public class MgPaulsstoryPuzzle : APuzzleBase, ICanvasRaycastFilter, IPointerEnterHandler, IPointerExitHandler
{
    protected Image _selfImage;
    [SerializeField]
    private Image _focusImage;

    [Header("For mg with drop on any place")]
    [SerializeField]
    private bool _isPuzzlesReturns = true;
    [SerializeField]
    private RectTransform _avalibleRect;
    [SerializeField]
    private RectTransform _rectForGrmBlock;

    public bool IsReturning { get; set; }

    public override void Init()
    {
        base.Init();
        _selfImage = GetComponent<Image>();
    }

    public override void SetClickable(bool isClickable)
    {
        base.SetClickable(isClickable);
        _selfImage.raycastTarget = isClickable;
    }

    protected override void BeginDrag()
    {
        _focusImage.DOFade(0, 0.2f);

        // Moving to the last sibling draws the piece above the others while it is dragged.
        transform.SetAsLastSibling();
        base.BeginDrag();
        _selfImage.raycastTarget = true;
    }

    protected override IEnumerator WrongDropCoroutine()
    {
        if (_isPuzzlesReturns)
        {
            // The base routine runs as its own coroutine, so this one finishes after a single
            // frame.
            StartCoroutine(base.WrongDropCoroutine());
        }
        else
        {
            if (!_avalibleRect.IsPointerInRect())
            {
                Vector2 closetPoint = _avalibleRect.GetClosestPointToRect(transform.position);
                transform.position = closetPoint;
            }
        }

        yield return null;
    }

    public bool IsRaycastLocationValid(Vector2 screenPos, Camera eventCamera)
    {
        Vector3 pos = Vector3.zero;
        bool hasHit = RectTransformUtility.ScreenPointToWorldPointInRectangle(
            transform as RectTransform,
            screenPos,
            eventCamera,
            out pos);

        if (hasHit)
        {
            // Only points inside _selfCollider count, so parts of the rect outside the collider
            // let clicks pass through.
            hasHit = _selfCollider.OverlapPoint(pos);
        }

        return hasHit;
    }

    protected override void UpdateDragPosition(DRAGTYPE dragType)
    {
        // Leaving _rectForGrmBlock ends the drag, though the base position update still runs this
        // frame.
        if (_rectForGrmBlock != null && !_rectForGrmBlock.IsPointerInRect())
        {
            EndDrag(dragType);
        }

        base.UpdateDragPosition(dragType);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // No highlight is shown while the piece is being dragged.
        if (!_isInDrag)
        {
            _focusImage.DOFade(1, 0.2f);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        _focusImage.DOFade(0, 0.2f);
    }
}
