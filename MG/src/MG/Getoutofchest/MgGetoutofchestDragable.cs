/*
 * Makes the chest-escape object draggable with the pointer. A press plays an optional sound,
 * starts the helper's drag coroutine with OnDraging and OnEndDrag as callbacks, and raises
 * OnStartDrag. While _isDragging is set, each drag callback moves the object to the pointer and
 * raises OnDrag; the end callback stops the drag and raises OnDragDrop. StopDrag lets the stage
 * cut a drag short, after which drag callbacks no longer move the object.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Getoutofchest
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgGetoutofchestDragable : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private AudioClip _startDragSound;
        
        private Vector3 _startDeltaCursorPosition;
        private bool _isDragging;
        private Coroutine _dragCoroutine;

        public event Action OnStartDrag;
        public event Action OnDragDrop;
        public event Action OnDrag;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_startDragSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_startDragSound);
            }
            
            _isDragging = true;
            // Offset between the pointer and the object at the moment of the press.
            _startDeltaCursorPosition = (Vector3)DragDropHelpMethods.GetPointerPosition() - transform.position;
            _dragCoroutine = StartCoroutine(
                DragDropHelpMethods.DragCoroutine(OnDraging, OnEndDrag));
            OnStartDrag?.Invoke();
        }

        /// <summary>
        /// Ignored once StopDrag has cleared _isDragging, so the object stays wherever the stage
        /// stopped it.
        /// </summary>
        private void OnDraging(DRAGTYPE type)
        {
            if (_isDragging)
            {
                transform.position = DragDropHelpMethods.GetPointerPosition();
                OnDrag?.Invoke();
            }
        }

        /// <summary>
        /// StopDrag runs before OnDragDrop, so handlers see the drag already ended.
        /// </summary>
        private void OnEndDrag(DRAGTYPE type)
        {
            StopDrag();
            OnDragDrop?.Invoke();
        }
        
        /// <summary>
        /// Safe to call before any drag has started, because the coroutine handle is checked for
        /// null.
        /// </summary>
        public void StopDrag()
        {
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
            }

            _isDragging = false;
        }
    }
}
