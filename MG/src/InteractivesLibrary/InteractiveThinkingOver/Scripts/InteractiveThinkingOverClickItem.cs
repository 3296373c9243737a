/*
 * Click-phase item that passes itself to OnMouseClick subscribers; once placed it stops receiving
 * pointer clicks because its image's raycast target is turned off.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InteractivesLibrary.InteractiveThinkingOver.Scripts
{
    public class InteractiveThinkingOverClickItem : PointerEventsHandler
    {
        [SerializeField] private Image _image;

        public event Action<InteractiveThinkingOverClickItem> OnMouseClick;
        public bool IsPlaced { get; private set; }

        public override void OnPointerClick(PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        /// <summary>
        /// Used both for a live click and when progress is restored on load.
        /// </summary>
        public void SetItemPlaced()
        {
            _image.raycastTarget = false;
            IsPlaced = true;
        }
    }
}
