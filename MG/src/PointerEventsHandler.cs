/*
 * Turns Unity EventSystem pointer and drag callbacks into C# events. Each event passes the handler
 * itself and drops the PointerEventData. The callbacks are virtual, so a subclass that overrides
 * one without calling base stops that event from being raised.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerEventsHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, 
    IPointerClickHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        OnMouseEnter?.Invoke(this);
    }

    public virtual void OnPointerExit(PointerEventData eventData)
    {
        OnMouseExit?.Invoke(this);
    }
    
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        OnMouseClick?.Invoke(this);
    }
    
    public virtual void OnDrag(PointerEventData eventData)
    {
        OnMouseDrag?.Invoke(this);
    }
    
    public virtual void OnBeginDrag(PointerEventData eventData)
    {
        OnBeginMouseDrag?.Invoke(this);
    }

    public virtual void OnEndDrag(PointerEventData eventData)
    {
        OnEndMouseDrag?.Invoke(this);
    }

    /// <summary>
    /// Subscribers get only the sender. Position and button details from the pointer event are not
    /// passed on.
    /// </summary>
    public event Action<PointerEventsHandler> OnMouseEnter;
    public event Action<PointerEventsHandler> OnMouseExit;
    public event Action<PointerEventsHandler> OnMouseClick;
    public event Action<PointerEventsHandler> OnMouseDrag;
    
    public event Action<PointerEventsHandler> OnBeginMouseDrag;
    public event Action<PointerEventsHandler> OnEndMouseDrag;
}
