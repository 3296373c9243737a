/*
 * A puzzle piece that can be rotated and dragged, with a small record of its rotation and
 * placement. A click starts a drag only while the piece is upright. DragDropHelpMethods then runs
 * a coroutine that calls UpdateDragPosition to move the piece to the pointer and calls EndDrag
 * when the drag finishes. Listeners hear about the drag through OnDragStart and OnDragEnd, which
 * hands them the piece itself. Rotate and ReturnToStart animate with DOTween and hold a
 * LockController lock keyed by the piece until their tween completes.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace DorvaFen.mg_dogassembling.Scripts
{
    [Serializable]
    public class PuzzlePieceInfo
    {
        /// <summary>
        /// Whole degrees around z, with 0 meaning correct. It is written only when a Rotate tween
        /// completes.
        /// </summary>
        public int CurrentAngle;
        public bool IsPlaced;
    }
    
    [RequireComponent(typeof(PointerEnterHandler))]
    public class MgDogAssemblingPuzzlePiece : PointerEventsHandler
    {
        public Action OnDragStart;
        public Action<MgDogAssemblingPuzzlePiece> OnDragEnd;

        [SerializeField] private PuzzlePieceInfo _puzzlePieceInfo;

        [SerializeField] private Image _image;

        [SerializeField] private Transform _parent;

        private const int CORRECT_ANGLE = 0;

        private Coroutine _dragCoroutine;

        public Image GetImage
        {
            get { return _image; }
        }

        public PuzzlePieceInfo GetPuzzlePieceInfo
        {
            get { return _puzzlePieceInfo; }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            
            // A piece that is not upright ignores the click and cannot be picked up.
            if(_puzzlePieceInfo.CurrentAngle != CORRECT_ANGLE)
                return;
            
            OnDragStart?.Invoke();
            
            // Turning off raycasts lets pointer events reach whatever lies under the dragged
            // piece, such as zones. In this class only ReturnToStart turns them back on.
            GetImage.raycastTarget = false;
            // Moving the parent to the end of its sibling list draws the piece above its siblings
            // while it is dragged.
            _parent.SetAsLastSibling();

            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag));
        }

        /// <summary>
        /// Clearing both callbacks on disable means subscribers must subscribe again after the
        /// piece is re-enabled.
        /// </summary>
        private void OnDisable()
        {
            OnDragStart = null;
            OnDragEnd = null;
        }

        private void EndDrag(DRAGTYPE obj)
        {
            // Stops the drag coroutine first, so no further position updates run after the drag
            // has ended.
            StopCoroutine(_dragCoroutine);

            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
            OnDragEnd?.Invoke(this);
        }

        private void UpdateDragPosition(DRAGTYPE dragtype = DRAGTYPE.DEFAULT)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET);
            var pointerPosition = DragDropHelpMethods.GetPointerPosition();
            transform.position = pointerPosition;
        }

        /// <summary>
        /// If the piece is already upright, the callback runs at once with no tween and no lock.
        /// </summary>
        public void RotateToCorrectAngle(float duration, Action onComplete = null)
        {
            if (_puzzlePieceInfo.CurrentAngle == CORRECT_ANGLE)
            {
                onComplete?.Invoke();
                return;
                
            }
            
            Rotate(CORRECT_ANGLE, duration, onComplete);
        }
        
        public void Rotate(float zAngle, float duration, Action onComplete = null)
        {
            // The lock is keyed by this piece and is released in the tween's completion callback,
            // after onComplete has run.
            LockController.Instance.Lock(this);
            
            transform.DORotate(new Vector3(0, 0, zAngle), duration).OnComplete(() =>
            {
                // Reads back the rotation as a whole number of degrees; an upright piece that reads
                // just under 360 rounds to 360, which is wrapped to 0 so it counts as correct.
                _puzzlePieceInfo.CurrentAngle = Mathf.RoundToInt(transform.eulerAngles.z) % 360;

                onComplete?.Invoke();
                LockController.Instance.UnLock(this);
            });
        }

        
        
        public void ReturnToStart(float duration)
        {
            LockController.Instance.Lock(this);
            // Zero local position puts the piece back on its parent's origin, which is where it
            // starts.
            transform.DOLocalMove(Vector3.zero, duration).OnComplete(() =>
            {
                GetImage.raycastTarget = true;
                LockController.Instance.UnLock(this);
            });
        }
    }
}
