/*
 * A clickable slot that reports its position transform and itself through OnMouseClick, and shows
 * a marker that bounces in a loop while the slot is empty.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class Cell : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    private bool _isEmpty = true;

    [SerializeField]
    private SpriteRenderer _add;

    [SerializeField]
    private Transform _position;

    private Collider2D _collider;

    public event Action<Transform, Cell> OnMouseClick;

    public SpriteRenderer Add
    {
        get => _add;
        set => _add = value;
    }

    public bool IsEmpty
    {
        get => _isEmpty;
        set => _isEmpty = value;
    }

    public void Init()
    {
        // Init must run before ShowAdd, which uses this collider; clicks stay off until
        // ShowAdd(true) is called on an empty cell.
        _collider = GetComponent<Collider2D>();
        _collider.enabled = false;
        _add.transform.DOLocalJump(_add.transform.localPosition, 10, 1, 1f, true).SetLoops(-1);
    }

    public void ShowAdd(bool state, Action onComplete = null)
    {
        // An occupied cell changes neither the marker nor the collider but still calls onComplete,
        // so callers waiting on it go on.
        if (_isEmpty)
        {
            _add.DOFade(state ? 1 : 0, 0.3f).OnComplete(() => { onComplete?.Invoke(); });
            _collider.enabled = state;
        }
        else
            onComplete?.Invoke();
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        OnMouseClick?.Invoke(_position, this);
    }
}
