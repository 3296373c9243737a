/*
 * Makes a piece draggable: a pointer press starts a drag, and the piece follows the pointer until
 * the drag ends. A drop counts as correct when the piece's position lies inside the target
 * collider's bounds. A correct drop makes the piece unclickable, and a wrong drop can tween it
 * back to where the drag began. Subclasses extend BeginDrag, ProcessCorrectDrop and
 * WrongDropCoroutine, and listeners get OnBeginDrag and OnEndDrag with the verdict. Init must run
 * before SetClickable or IsColliderDisabled, because both use the collider that Init caches.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class APuzzleBase : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] protected int _id;
    /// <summary>
    /// When false, a wrong drop leaves the piece where it was released.
    /// </summary>
    [SerializeField] private bool _needSnapBackOnWrongDrop = true;
    [SerializeField] protected Collider2D _targetCollider;

    /// <summary>
    /// Stops a second press during a drag from starting another drag coroutine.
    /// </summary>
    protected bool _isInDrag;
    protected Transform _startParent;
    protected Vector2 _startPosition;
    private Coroutine _dragCoroutine;
    protected Collider2D _selfCollider;

    public event Action<APuzzleBase> OnBeginDrag;
    public event Action<APuzzleBase, bool> OnEndDrag;

    public int Id { get => _id; set => _id = value; }
    public Collider2D TargetCollider => _targetCollider;
    public bool IsColliderDisabled => !_selfCollider.enabled;

    public virtual void Init()
    {
        _selfCollider = GetComponent<Collider2D>();
    }

    public virtual void SetClickable(bool isClickable)
    {
        _selfCollider.enabled = isClickable;
    }

    public void SetTargetCollider(Collider2D collider)
    {
        _targetCollider = collider;
    }

    public void MoveToTarget(Action onComplete, float time = 0.25f)
    {
        transform.DOMove(_targetCollider.transform.position, time).OnComplete(() =>
        {
            onComplete?.Invoke();
        });
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_isInDrag)
        {
            BeginDrag();
        }
    }

    protected virtual void BeginDrag()
    {
        _isInDrag = true;

        CursorManager.Instance.ShowCursor(CURSORTYPE.NULL);

        _startPosition = transform.position;
        _startParent = transform.parent;

        // UpdateDragPosition and EndDrag are handed to the helper coroutine as callbacks, and the
        // handle is kept so EndDrag can stop the coroutine.
        _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag, DRAGTYPE.DEFAULT));

        OnBeginDrag?.Invoke(this);
    }

    protected void EndDrag(DRAGTYPE dragType)
    {
        _isInDrag = false;
        StopCoroutine(_dragCoroutine);

        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);

        // Only the piece's pivot point is tested, so a piece whose pivot is inside counts even if
        // its sprite hangs over the edge.
        var isCorrect = _targetCollider.bounds.Contains(transform.position);
        if (isCorrect)
        {
            ProcessCorrectDrop();
        }
        else
        {
            StartCoroutine(WrongDropCoroutine());
        }

        // Listeners hear this after a correct piece has already been made unclickable.
        OnEndDrag?.Invoke(this, isCorrect);
    }

    protected virtual void ProcessCorrectDrop()
    {
        SetClickable(false);
    }

    protected virtual IEnumerator WrongDropCoroutine()
    {
        if (_needSnapBackOnWrongDrop)
        {
            // The lock is held for the same 0.25 s as the return tween.
            LockController.Instance.Lock(this);
            transform.DOMove(_startPosition, 0.25f);
            yield return new WaitForSeconds(0.25f);
            LockController.Instance.UnLock(this);
        }
    }

    protected virtual void UpdateDragPosition(DRAGTYPE dragType)
    {
        var position = DragDropHelpMethods.GetPointerPosition();
        transform.position = position;
        Cursor.visible = false;
    }
}
