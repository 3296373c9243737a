/*
 * A pointer press on this zone counts as a miss click for the current hidden-object scene, except
 * while InterfaceController's BbtController reports IsShown.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class HOMissClicksZone : MonoBehaviour, IPointerDownHandler
{
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (!InterfaceController.Instance.BbtController.IsShown)
        {
            WIGetMoneyManager.IncreaseHOMissClickCount();
        }
    }
}
