/*
 * Moves a puzzle piece between slots by a flick. A click or drag start records the pointer
 * position, and StartMovementCoroutine turns the pointer's travel into a straight move along one
 * axis. The move continues until a trigger contact with a busy slot or a non-slot collider snaps
 * the piece back into the last slot it claimed. A free slot it passes through is claimed on the
 * way, with IsBusy handed from the old slot to the new one. MoveToCorrectSlot ends play by
 * tweening the piece into its correct slot, and later trigger contacts are then ignored.
 */
using System;
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_castlescheme.Scripts
{
    /// <summary>
    /// CurrentId and CorrectSlotId are compared by MoveToCorrectSlot to decide whether the piece
    /// must move.
    /// </summary>
    [Serializable]
    public class PieceInfo
    {
        public int CurrentId { get; set; }
        public int CorrectSlotId { get; set; }
    }
    public class MgCastleSchemePiece : PointerEventsHandler
    {
        [SerializeField] private Image _add;
        /// <summary>
        /// Set by either a click or a drag start, and measured against in StartMovementCoroutine.
        /// </summary>
        private Vector2 _startPosition;
        private const float _speed = 100f;
        private MgCastleSchemeSlot _currentSlot;
        private bool _isMoving;
        /// <summary>
        /// Once set, OnTriggerEnter2D ignores every contact, so no slot can be claimed during or
        /// after the final tween.
        /// </summary>
        private bool _isFinalMove;

        public PieceInfo PieceInfo { get; set; } = new PieceInfo();
        public Action OnDragStart { get; set; }
        public Action<MgCastleSchemeSlot> OnMovementEnd { get; set; }

        public void SetAddState(bool state)
        {
            _add.gameObject.SetActive(state);
        }

        /// <summary>
        /// Snaps the piece into the given slot and stops any running move loop. IsBusy on the slot
        /// is left unchanged.
        /// </summary>
        public void Init(PieceInfo pieceInfo, MgCastleSchemeSlot slot)
        {
            _isMoving = false;
            PieceInfo = pieceInfo;
            _currentSlot = slot;
            transform.SetParent(_currentSlot.transform);
            transform.localPosition = Vector2.zero;
        }

        public void MoveToCorrectSlot(Transform correctSlot, float tweenTime, Action onComplete = null)
        {
            _isFinalMove = true;
            _isMoving = false;
            // A piece already in its correct slot gets no tween, and the callback runs at once.
            if (PieceInfo.CurrentId == PieceInfo.CorrectSlotId)
            {
                onComplete?.Invoke();
            }
            else
            {
                transform.SetParent(correctSlot);
                transform.DOLocalMove(Vector2.zero, tweenTime).OnComplete(() => { onComplete?.Invoke(); });
            }
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            _startPosition = DragDropHelpMethods.GetPointerPosition();
            OnDragStart?.Invoke();
        }

        public override void OnBeginDrag(PointerEventData eventData)
        {
            _startPosition = DragDropHelpMethods.GetPointerPosition();
            OnDragStart?.Invoke();
        }

        /// <summary>
        /// Moves shorter than half the width of the _add image count as a tap. With a width of 80,
        /// any travel under 40 units reports the current slot and does not move.
        /// </summary>
        public void StartMovementCoroutine(float speed)
        {
            var direction = DragDropHelpMethods.GetPointerPosition() - _startPosition;
            
            if (direction.magnitude < _add.rectTransform.rect.width/2)
            {
                OnMovementEnd?.Invoke(_currentSlot);
                return;
            }
            
            // Each trigger contact in OnTriggerEnter2D unlocks before any flag is checked.
            LockController.Instance.Lock(this);
            
            // Keeps only the dominant axis. For example, (30, -70) becomes (0, -70) and is
            // normalized to (0, -1).
            if (Mathf.Abs(direction.x) > Mathf.Abs(direction.y))
            {
                direction.y = 0f;
            }
            else
            {
                direction.x = 0f;
            }

            _isMoving = true;
            StartCoroutine(MovementCoroutine(direction.normalized, speed));
        }
        
        private IEnumerator MovementCoroutine(Vector2 direction, float speed)
        {
            while (_isMoving)
            {
                // Runs until StopMovement, Init or a final move clears the flag; the speed argument
                // is used, not the _speed constant.
                transform.position += (Vector3)direction * Time.deltaTime * speed;
                yield return null;
            }
        }
        
        /// <summary>
        /// Returns the piece to _currentSlot, which is the last free slot claimed during the move,
        /// or the starting slot if none was claimed.
        /// </summary>
        private void StopMovement()
        {
            _isMoving = false;
            transform.SetParent(_currentSlot.transform);
            transform.localPosition = Vector2.zero;
            OnMovementEnd?.Invoke(_currentSlot);
        }

        private void OnTriggerEnter2D(Collider2D col)
        {
            LockController.Instance.UnLock(this);

            // Contacts after the move has stopped, or during the final tween, still unlock, but
            // change nothing else.
            if (_isFinalMove || !_isMoving)
            {
                return;
            }
            
            var slot = col.gameObject.GetComponent<MgCastleSchemeSlot>();

            // Touching the slot the piece already owns is ignored, so leaving it does not stop the
            // move.
            if (slot == _currentSlot)
            {
                return;
            }
            
            // A free slot is claimed and the piece keeps moving. A busy slot, or any collider
            // without a slot component, ends the move.
            if (slot != null && !slot.IsBusy)
            {
                _currentSlot.IsBusy = false;
                _currentSlot = slot;
                _currentSlot.IsBusy = true;
            }
            else
            {
                StopMovement();
            }
        }

        private void OnDestroy()
        {
            // Ends the move loop so it does not keep moving a destroyed transform.
            StopAllCoroutines();
        }
    }
}
