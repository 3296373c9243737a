/*
 * Contract for objects dragged through the non-UI StartDrag overload: the click handler, the
 * trigger handlers and the CheckBehavior that BaseDragNDrop.StopDrag calls on drop.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class NotUIDragObjectBase : MonoBehaviour, IPointerClickHandler
{
    public abstract void OnPointerClick(PointerEventData pointerEventData);
    protected abstract void OnTriggerEnter2D(Collider2D other);
    protected abstract void OnTriggerExit2D(Collider2D other);
    public abstract void CheckBehavior();
}
