/*
 * Invokes ExecutedUnityEvent on each pointer-down on this object; the handler is virtual so
 * subclasses can replace it.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class OnClickExecuteUnityEvent : MonoBehaviour, IPointerDownHandler
{
    public UnityEvent ExecutedUnityEvent = new UnityEvent();

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        ExecutedUnityEvent.Invoke();
    }
}
