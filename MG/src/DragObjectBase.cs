/*
 * Base for pointer-dragged objects. A press records the start position, moves the object under
 * _dragLayer and starts a drag. Trigger contacts keep a duplicate-free list of overlapped drop
 * zones for subclasses to use in CheckBehavior.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class DragObjectBase : MonoBehaviour, IPointerDownHandler
{
    protected Vector3 _startPosition = Vector3.zero;
    
    [SerializeField]
    protected Transform _currentLayer;
    [SerializeField]
    protected Transform _dragLayer;
    
    protected List<GameObject> _intersections = new List<GameObject>();

    public abstract void CheckBehavior();
    
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // Zero means "not recorded yet", so a start exactly at the local origin is recorded again
        // on each press.
        if (_startPosition == Vector3.zero)
        {
            _startPosition = transform.localPosition;
        }

        if (_dragLayer)
        {
            transform.SetParent(_dragLayer);
        }
        BaseDragNDrop.StartDrag(this);
    }

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        // Only objects carrying a DropZoneBase are tracked, so exits can only remove such objects.
        if (other.gameObject.GetComponent<DropZoneBase>())
        {
            if (!_intersections.Exists(x => x == other.gameObject))
            {
                _intersections.Add(other.gameObject);
            }
        }
    }

    protected virtual void OnTriggerExit2D(Collider2D other)
    {
        if (_intersections.Exists(x => x == other.gameObject))
        {
            _intersections.Remove(other.gameObject);
        }
    }
}
