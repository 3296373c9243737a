/*
 * Finds an area event of the current location by object name and, if that object has an
 * OnEnableEvent component, calls its OnEnable directly.
 */
using UnityEngine;

public class InvComplexLocationEventLoader : MonoBehaviour
{
    public void EnableLocationEvent(string eventName)
    {
        if (LocationController.Current.AreaEvents.Find(x => x.name == eventName).TryGetComponent(out OnEnableEvent onEnableEvent))
            onEnableEvent.OnEnable();
    }
}
