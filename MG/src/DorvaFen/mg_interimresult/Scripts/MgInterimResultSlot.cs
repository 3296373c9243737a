/*
 * Marks a drop target: IsAbove is true while the pointer is over the slot, which a dragged piece
 * allows by not catching raycasts, and SetTextState shows or hides its label through alpha.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mg_interimresult.Scripts
{
    public class MgInterimResultSlot : PointerEventsHandler
    {
        [SerializeField] private TMP_Text _text;
        
        public bool IsAbove { get; private set; }
        
        public void SetTextState(bool state)
        {
            _text.alpha = state ? 1 : 0;
        }
        
        
        public override void OnPointerEnter(PointerEventData eventData)
        {
            IsAbove = true;
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            IsAbove = false;
        }
    }
}
