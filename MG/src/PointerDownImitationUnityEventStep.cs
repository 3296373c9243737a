/*
 * Sends a synthetic pointer-down event to a given object through the EventSystem, so its
 * pointer-down handlers run as if it were pressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PointerDownImitationUnityEventStep : MonoBehaviour
{
    public void ImitatePointerDownOnObject(GameObject obj)
    {
        // The event data is built from the current EventSystem only, so position, button and other
        // fields keep their default values.
        ExecuteEvents.Execute(obj,
            new PointerEventData(EventSystem.current),
            ExecuteEvents.pointerDownHandler);
    }
}
