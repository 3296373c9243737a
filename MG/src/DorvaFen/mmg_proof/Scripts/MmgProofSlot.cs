/*
 * Drop target for a proof piece: pointer enter and exit keep IsAbove current for the stage to read
 * when a drag ends, and SetItemState shows or hides the placed item image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_proof.Scripts
{
    public class MmgProofSlot : PointerEventsHandler
    {
        [SerializeField] private Image _item;
        
        public bool IsAbove { get; private set; }

        public void SetItemState(bool state)
        {
            _item.gameObject.SetActive(state);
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
