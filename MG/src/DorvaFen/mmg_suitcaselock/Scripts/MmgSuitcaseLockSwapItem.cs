/*
 * A clickable UI item for the swap puzzle that reports clicks through OnMouseClick and carries its
 * SwapItemInfo. It switches a selection highlight and a correct-position light, and each switch
 * also toggles the image's raycast target, which controls whether the item can be clicked.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_suitcaselock.Scripts
{
    public class MmgSuitcaseLockSwapItem : PointerEventsHandler
    {
        [SerializeField] private Image _image;
        
        [SerializeField] private SwapItemInfo _info;
        
        [SerializeField] private GameObject _correctLight;

        [SerializeField] private GameObject _highLight;
        
        public event Action<MmgSuitcaseLockSwapItem> OnMouseClick;          
        
        public SwapItemInfo SwapItemInfo
        {
            get => _info;
            set => _info = value;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetItemState(bool state)
        {
            // False marks the item as placed: clicks stop and the correct light shows; true does
            // the reverse.
            _image.raycastTarget = state;
            _correctLight.SetActive(!state);
        }

        public void SetHighlightState(bool state)
        {
            _image.raycastTarget = !state;
            _highLight.SetActive(state);
        }
        
        public void SetPosition(Transform parentTransform)
        {
            // Snaps the item to the new parent's origin at unit scale.
            transform.SetParent(parentTransform);
            transform.localPosition = Vector2.zero;
            transform.localScale = Vector3.one;
        }
        
        public void CheckCurrentIndex()
        {
            // Only locks a correctly placed item; it never unlocks one.
            if(_info.CurrentIndex == _info.CorrectIndex)
                SetItemState(false);
        }
    }
}
