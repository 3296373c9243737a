/*
 * Forwards pointer enter and exit events on this object to UnityEvents assigned in the Inspector,
 * so responses are configured without code.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class MmgSecretsignsPointerEnterExit : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public UnityEvent onPointerEnter;
    public UnityEvent onPointerExit;

    public void OnPointerEnter(PointerEventData eventData)
    {
        onPointerEnter.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onPointerExit.Invoke();
    }
}
