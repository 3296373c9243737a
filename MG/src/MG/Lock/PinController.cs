/*
 * Makes a clickable pin that tracks the pointer. Init starts a drag coroutine that moves the
 * object to the pointer position on each update, skipping updates while TimeManager.Pause is set,
 * and each pointer click raises OnClick. StopDrag ends the tracking and deactivates the object.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace MG.Lock
{
    public class PinController : MonoBehaviour, IPointerClickHandler
    {
        public event Action OnClick;
        
        private Coroutine _dragCoroutine;
        
        public void Init()
        {
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition));            
        }

        public void StopDrag()
        {
            if(_dragCoroutine != null)
                StopCoroutine(_dragCoroutine);
            
            _dragCoroutine = null;
            
            gameObject.SetActive(false);
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            if (TimeManager.Pause)
                return;
            
            transform.position = DragDropHelpMethods.GetPointerPosition();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke();
        }
    }
}
