/*
 * A drop target that records whether the pointer is over it and shows its fill state. SetState
 * with no arguments shows an empty slot that accepts raycasts. Busy with the correct item hides
 * the slot. Busy with a wrong item keeps it visible without raycasts and turns on _wrongLight.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_storyofsorrow.Scripts
{

    public class MgStoryOfSorrowSlot : PointerEventsHandler
    {
        [SerializeField] private Image _slot;
        [SerializeField] private Image _wrongLight;
        public bool IsOverZone { get; private set; }
        public void SetState(bool isBusy = false, bool isItemCorrect = false)
        {
            // Clears the hover flag whenever the state changes.
            IsOverZone = false;
            _slot.raycastTarget = !isBusy;
            _slot.gameObject.SetActive(!isBusy || !isItemCorrect);
            if (isBusy && !isItemCorrect)
            {
                _wrongLight.gameObject.SetActive(true);
                return;
            }
            _wrongLight.gameObject.SetActive(false);   
        }
        public override void OnPointerEnter(PointerEventData eventData)
        {
            IsOverZone = true;
        }
        public override void OnPointerExit(PointerEventData eventData)
        {
            IsOverZone = false;
        }
    }
}
