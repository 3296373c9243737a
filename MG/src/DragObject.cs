/*
 * A sprite object picked up by pressing it and dropped on the next press. Pickup raises its
 * sprites' sorting order and starts a drag at depth -1. The drop restores the orders, runs the
 * steps of any overlapped DropZone that waits for this object, and snaps the object back to its
 * start position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class DragObject : DragObjectBase
{
    [SerializeField] private List<SpriteRenderer> _sprites;
    [SerializeField] private int _increseLayerWhileDragBy;
    [SerializeField] private AudioClip _pickUpSound;
    [SerializeField] private AudioClip _dropSound;
    
    private Collider2D _collider;
    private List<int> _layers = new List<int>();
    
    private void Awake()
    {
        _collider = GetComponent<Collider2D>();
        _startPosition = transform.localPosition;

        for (int i = 0; i < _sprites.Count; i++)
        {
            // Original orders are stored by index and restored in the same order, so _sprites must
            // keep its length after Awake.
            _layers.Add(_sprites[i].sortingOrder);
        }
    }

    public override void CheckBehavior()
    {
        AudioSystem.Instance.PlayEffectSound(_dropSound);
        for (int i = 0; i < _sprites.Count; i++)
        {
            _sprites[i].sortingOrder = _layers[i];
        }
        
        for (int i = 0; i < _intersections.Count; i++)
        {
            if (_intersections[i].TryGetComponent(out DropZone dropZone))
            {
                if (dropZone.ObjectToWaitingFor == this)
                {
                    dropZone.ExecuteSteps();
                }
            }
        }
        
        if (_currentLayer)
        {
            transform.SetParent(_currentLayer);
        }
        // The object returns to its start whether or not a zone matched, now relative to
        // _currentLayer when that field is set.
        transform.localPosition =_startPosition;
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        AudioSystem.Instance.PlayEffectSound(_pickUpSound, false);
        foreach (SpriteRenderer sprite in _sprites)
        {
            sprite. sortingOrder += _increseLayerWhileDragBy;
        }
        // This override does not call the base method, so there is no reparenting to _dragLayer,
        // and _startPosition comes from Awake.
        BaseDragNDrop.StartDrag(this, -1);
    }
}
