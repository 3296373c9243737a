/*
 * Turns a pointer press on this object into an HO miss click, ignoring presses while the
 * BbtController reports itself shown.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace HOSystem
{
    public class HOMissClickArea : MonoBehaviour, IPointerDownHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if(InterfaceController.Instance.BbtController.IsShown)
                return;
            
            HOMissClickManager.OnHOMissClick();
        }
    }
}
