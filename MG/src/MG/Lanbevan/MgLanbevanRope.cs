/*
 * Lets the player drag a rope vertically and moves a linked set of parts the opposite way, so
 * raising the rope lowers the parts. Init records the fixed X positions and both Y ranges, and it
 * must run before any drag. A pointer press hands UpdateObjectPosition and CheckStopDrag to the
 * shared drag coroutine. Releasing the pointer, CheckStopDrag, or disabling the object ends the
 * drag and reports the final rope Y to the stage. ResetPosition tweens both objects back to the
 * pose with the rope at its minimum, under a lock.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Lanbevan
{
    public class MgLanbevanRope : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private MgLanbevanStage _mgManager;
        private Transform _miniParts;
        private Coroutine _dragCoroutine;
        private float _ropeXCoordinate;
        private float _partsXCoordinate;
        /// <summary>
        /// Gap between the rope's Y and the pointer's Y at press time, in parent space; adding it
        /// back keeps the grabbed point under the pointer so the rope does not jump.
        /// </summary>
        private float _yOffset;
        private MgLanbevanStage.YValues _yValues;
        private float _ropeDistance;
        private float _miniPartsDistance;
        private AudioClip _onRopeClickSound;

        public void Init(MgLanbevanStage mgManager, Transform miniParts, MgLanbevanStage.YValues yValues, AudioClip onRopeClickSound)
        {
            _mgManager = mgManager;
            _miniParts = miniParts;
            _yValues = yValues;
            _onRopeClickSound = onRopeClickSound;
            _ropeXCoordinate = transform.localPosition.x;
            _partsXCoordinate = _miniParts.localPosition.x;
            // Spans of both ranges, used to map rope Y to parts Y; MaxRopeY and MinRopeY must
            // differ or the mapping divides by zero.
            _ropeDistance = yValues.MaxRopeY - yValues.MinRopeY;
            _miniPartsDistance = (yValues.MaxMiniPartsY - yValues.MinMiniPartsY);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A null coroutine means no drag is running, so a second press during a drag is
            // ignored.
            if (_dragCoroutine == null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onRopeClickSound);

                _yOffset = transform.localPosition.y - transform.parent.InverseTransformPoint(DragDropHelpMethods.GetPointerPosition()).y;
                _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag, DRAGTYPE.DEFAULT));
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_dragCoroutine != null)
            {
                StopDrag();
            }
        }

        private void UpdateObjectPosition(DRAGTYPE dragType)
        {
            // Pointer Y in the parent's space plus the grab offset, then clamped into the rope
            // range.
            var position = transform.parent.InverseTransformPoint(DragDropHelpMethods.GetPointerPosition()).y + _yOffset;
            if (position > _yValues.MaxRopeY)
            {
                position = _yValues.MaxRopeY;
            }
            else if (position < _yValues.MinRopeY)
            {
                position = _yValues.MinRopeY;
            }
            transform.localPosition = new Vector2(_ropeXCoordinate, position);
            // Inverse linear map: with rope range 0..2 and parts range 1..5, a rope at Y 1 gives 5
            // - (1 - 0) / 2 * 4 = 3, and a rope at its minimum puts the parts at their maximum.
            var miniPartsPosition = _yValues.MaxMiniPartsY - (position - _yValues.MinRopeY) / _ropeDistance * _miniPartsDistance;
            _miniParts.localPosition = new Vector2(_partsXCoordinate, miniPartsPosition);
        }

        /// <summary>
        /// Places the rope at a given Y and moves the parts with the same mapping as dragging, but
        /// without clamping, so callers must pass a Y inside the rope range.
        /// </summary>
        public void SetPosition(float newRopeY)
        {
            transform.localPosition = new Vector2(_ropeXCoordinate, newRopeY);
            var miniPartsPosition = _yValues.MaxMiniPartsY - (newRopeY - _yValues.MinRopeY) / _ropeDistance * _miniPartsDistance;
            _miniParts.localPosition = new Vector2(_partsXCoordinate, miniPartsPosition);
        }

        /// <summary>
        /// Tweens the parts to their maximum and the rope to its minimum, which correspond under
        /// the mapping; the lock keyed by this object is released, and onComplete invoked, only
        /// when the rope tween finishes.
        /// </summary>
        public void ResetPosition(float tweenTime, Action onComplete = null)
        {
            LockController.Instance.Lock(this);
            _miniParts.DOLocalMoveY(_yValues.MaxMiniPartsY, tweenTime);
            transform.DOLocalMoveY(_yValues.MinRopeY, tweenTime).OnComplete(() =>
            { 
                LockController.Instance.UnLock(this); 
                onComplete?.Invoke();
            });
        }

        private void CheckStopDrag(DRAGTYPE dragType)
        {
            StopDrag();
        }

        /// <summary>
        /// Saves only when a drag was actually running, so repeated calls from pointer-up,
        /// CheckStopDrag and OnDisable report once.
        /// </summary>
        private void StopDrag()
        {
            if (_dragCoroutine != null)
            {
                StopCoroutine(_dragCoroutine);
                _dragCoroutine = null;
                if (_mgManager != null)
                {
                    _mgManager.SaveRopeYCoordinate(transform.localPosition.y);
                }
            }
        }

        /// <summary>
        /// Ending the drag here stops the coroutine and still saves the last position when the
        /// object is deactivated mid-drag.
        /// </summary>
        private void OnDisable()
        {
            StopDrag();
        }
    }
}
