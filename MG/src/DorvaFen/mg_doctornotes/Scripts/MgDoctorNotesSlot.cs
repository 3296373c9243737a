/*
 * A drop slot that tracks whether the pointer is over it in IsAbove, shows or hides its label
 * through alpha, and can flash an error overlay for a given time.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_doctornotes.Scripts
{
    public class MgDoctorNotesSlot : PointerEventsHandler
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private Image _wrongAdd;
        
        public bool IsAbove { get; private set; }
        
        public void SetTextState(bool state) 
        {
            _text.alpha = state ? 1 : 0;
        }
        
        public void SetRaycastTargetSate(bool state) 
        {
            _text.raycastTarget = state;
        }

        public void PlayWrongAnimation(float time)
        {
            if (_wrongAdd == null)
            {
                return;
            }
            
            _wrongAdd.gameObject.SetActive(true);
            // The final true makes the delay ignore Time.timeScale, so the overlay hides after
            // real seconds even while time is scaled or paused.
            DOVirtual.DelayedCall(time, () =>
            {
                _wrongAdd.gameObject.SetActive(false);
            }, true);
        }
        
        /// <summary>
        /// The base handler is not called; only the hover flag changes.
        /// </summary>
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
