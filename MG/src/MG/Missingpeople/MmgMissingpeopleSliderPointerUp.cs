/*
 * Relays a pointer release on its GameObject to the OnPointerUpAction callback; it does nothing
 * when no callback is set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Missingpeople
{
    public class MmgMissingpeopleSliderPointerUp : MonoBehaviour, IPointerUpHandler
    {
        public System.Action OnPointerUpAction;

        public void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpAction?.Invoke();
        }
    }
}
