/*
 * Draggable proof piece: a click starts a drag that follows the pointer, and the end of the drag
 * is reported to the stage through OnDragEnd. The stage then either keeps the piece or sends it
 * back with ReturnToStartPosition, which tweens to the position saved at pick-up.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_proof.Scripts
{
    public class MmgProofPiece : PointerEventsHandler
    {
        [SerializeField] private Image _image;
        
        public Action OnDragStart;
        public Action<MmgProofPiece> OnDragEnd;
        
        private Coroutine _dragCoroutine;

        private const float TWEEN_TIME = 0.5f;
        private const float TWEEN_TIME_SHORT = 0.2f;
        
        private Vector2 _startPosition;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            OnDragStart?.Invoke();
            // Saved so ReturnToStartPosition can tween back here; it is overwritten on each new
            // pick-up.
            _startPosition = transform.position;
            // Last sibling draws the piece above its siblings while it is dragged.
            transform.SetAsLastSibling();
            DoScalePiece(0.5f);
            // With raycasts off the piece no longer blocks the pointer, so the slot beneath
            // receives enter and exit events and can set IsAbove during the drag.
            _image.raycastTarget = false;
            _dragCoroutine =
                StartCoroutine(
                    DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag, DRAGTYPE.DEFAULT));
        }

        public void DoScalePiece(float scale, Action onComplete = null)
        {
            transform.DOScale(new Vector3(scale, scale), TWEEN_TIME_SHORT).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }
        
        public void ReturnToStartPosition(float tweenTime, Action onComplete = null)
        {
            // Scale and move run in parallel for tweenTime, but raycasts return only when the move
            // finishes, so the piece cannot be grabbed mid-flight; a tweenTime of 0 snaps it back
            // at once.
            transform.DOScale(new Vector3(1, 1), tweenTime);
            transform.DOMove(_startPosition, tweenTime).OnComplete(() =>
            {
                _image.raycastTarget = true;
                onComplete?.Invoke();  
            });
        }
        
        private void EndDrag(DRAGTYPE obj)
        {
            // The coroutine is stopped before OnDragEnd fires, so the stage's handler works with a
            // piece that no longer follows the pointer.
            StopCoroutine(_dragCoroutine);
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
            OnDragEnd?.Invoke(this);
        }
        
        private void UpdateDragPosition(DRAGTYPE obj)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
            Vector2 position = DragDropHelpMethods.GetPointerPosition();
            transform.position = position;
        }
    }
}
