/*
 * Makes a UI image draggable by pointer. A press moves it onto a drag layer and starts a helper
 * coroutine that reports each drag step and the release. Each step moves the piece with the
 * pointer and hides the cursor. Ending the drag, by release or by StopDrag, stops the coroutine,
 * shows the cursor and puts the piece back on its default layer.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(UnityEngine.UI.Image))]
public class MemoryPiece : MonoBehaviour, IPointerDownHandler
{
    [Header("Memory Piece Audio")]
    [SerializeField] private AudioClip _clickAudio;
    [SerializeField] private AudioClip _dropAudio;

    public event Action<MemoryPiece> OnStartDrag;
    public event Action<MemoryPiece> OnDragDrop;
    public event Action<MemoryPiece> OnDrag;

    private bool _isDragging;
    private Coroutine _dragCoroutine;
    private Vector3 _offset;

    private Transform _defaultLayer;
    private Transform _dragLayer;

    /// <summary>
    /// Must run before the first press, because press and release reparent the piece between these
    /// two layers.
    /// </summary>
    public void Init(Transform defaultLayer, Transform dragLayer)
    {
        _defaultLayer = defaultLayer;
        _dragLayer = dragLayer;

        transform.SetParent(_defaultLayer);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_clickAudio != null)
        { 
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAudio);
        }
        // Keeps the grab point. Pressing 10 units right of the centre gives an offset of 10, so
        // each step puts the centre 10 units left of the pointer and the piece does not jump.
        _offset = (Vector3)DragDropHelpMethods.GetPointerPosition() - transform.position;
        _isDragging = true;
        _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(OnDraging, OnEndDrag));
        transform.SetParent(_dragLayer);
        OnStartDrag?.Invoke(this);
    }

    private void OnDraging(DRAGTYPE type)
    {
        if (_isDragging)
        {
            Cursor.visible = false;
            transform.position = (Vector3)DragDropHelpMethods.GetPointerPosition() - _offset;
            OnDrag?.Invoke(this);
        }
    }

    private void OnEndDrag(DRAGTYPE type)
    {
        if (_dropAudio != null)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_dropAudio);  
        }
        StopDrag();
        OnDragDrop?.Invoke(this);
    }

    /// <summary>
    /// Also called by listeners to cancel a drag partway through; unlike a release, it plays no
    /// sound and raises no drop event.
    /// </summary>
    public void StopDrag()
    {
        if (_dragCoroutine != null)
            StopCoroutine(_dragCoroutine);

        Cursor.visible = true;
        transform.SetParent(_defaultLayer);
        _isDragging = false;
    }
}
