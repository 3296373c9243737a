/*
 * Shows the assigned overlay object while the pointer is over this UI element, and hides it on
 * pointer exit or when the component is disabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class AdditiveOnHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] protected GameObject AdditiveGO;

    public void OnPointerEnter(PointerEventData eventData)
    {
        AdditiveGO?.SetActive(true);
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        AdditiveGO?.SetActive(false);
    }

    private void OnDisable()
    {
        AdditiveGO.SetActive(false);
    }
}
