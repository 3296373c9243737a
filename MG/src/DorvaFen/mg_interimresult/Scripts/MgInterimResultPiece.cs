/*
 * Lets the player pick up an image piece with a click and carry it under the pointer until the
 * drag helper reports the end of the drag. The piece records where it started, shrinks to half
 * size and stops catching raycasts so slots beneath it can see the pointer. Listeners on OnDragEnd
 * decide the outcome and can call ReturnToStartPosition, which restores full scale and raycasting.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_interimresult.Scripts
{
    public class MgInterimResultPiece : PointerEventsHandler
    {
        public Action<MgInterimResultPiece> OnDragStart;
        public Action<MgInterimResultPiece> OnDragEnd;
        
        [SerializeField] private Image _image;
        private Coroutine _dragCoroutine;
        private Vector2 _startPosition;
        private const float TWEEN_TIME = .5f;
        private const float TWEEN_TIME_SHORT = .2f;

        public Image GetImage => _image;

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            OnDragStart?.Invoke(this);
            // Saved before the drag moves the piece; ReturnToStartPosition tweens back to this
            // world position.
            _startPosition = transform.position;
            DoScalePiece(.5f);
            // With raycasts off, pointer enter and exit events reach whatever lies under the
            // carried piece, such as a slot.
            _image.raycastTarget = false;
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag, DRAGTYPE.DEFAULT));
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
            transform.DOMove(_startPosition, tweenTime).OnComplete(() =>
            {
                transform.localScale = new Vector3(1, 1);
                _image.raycastTarget = true;
                onComplete?.Invoke();
            });
        }
        
        private void EndDrag(DRAGTYPE obj)
        {
            // Stops the per-frame position updates, so the piece stays where it was dropped.
            StopCoroutine(_dragCoroutine);
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
            OnDragEnd?.Invoke(this);
        }

        private void UpdateDragPosition(DRAGTYPE obj)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
            var mousePos = DragDropHelpMethods.GetPointerPosition();
            transform.position = mousePos;
        }
    }
}
