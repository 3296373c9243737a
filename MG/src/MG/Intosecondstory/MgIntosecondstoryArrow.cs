/*
 * Forwards a pointer press on this element to OnClick subscribers and passes itself, so a listener
 * can read its two-part grid step, ArrowDirection.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Intosecondstory
{
    public class MgIntosecondstoryArrow : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private int[] _arrowDirection= new int[2];
        
        public int[] ArrowDirection => _arrowDirection;

        public System.Action <MgIntosecondstoryArrow> OnClick;
        
        public void OnPointerDown(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }
    }
}
