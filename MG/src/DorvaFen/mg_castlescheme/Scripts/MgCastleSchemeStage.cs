/*
 * Runs a puzzle stage in which pieces are dragged between slots until every piece sits in its
 * correct slot. Progress lives in State as one PieceInfo per piece group, in _pieceGroups order,
 * and UpdateState rebuilds the pieces from it. A drag starts when a piece raises OnDragStart and
 * runs a drag coroutine that ends through EndDrag. It finishes when the piece reports
 * OnMovementEnd, which stores the new slot index, publishes the state and checks for a win.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mg_castlescheme.Scripts
{
    public class MgCastleSchemeStage : AMgStageController<MgCastleSchemeStage.State>
    {
        [SerializeField]
        private PieceGroup[] _pieceGroups;
        [SerializeField]
        private MgCastleSchemeSlot[] _slots;
        [SerializeField]
        private CanvasGroup _slotsGroup;
        [SerializeField]
        private AudioClip _firstClick;
        [SerializeField]
        private AudioClip _secondClick;

        [SerializeField] private float _pieceMovementSpeed = 700f;
        
        private const float TWEEN_TIME = 0.6f;

        private Coroutine _dragCoroutine;
        /// <summary>
        /// The piece being dragged or moving. CheckStartDrag sets it, and OnMovementEnd, a
        /// cancelled EndDrag or UpdateState clears it. Any drag start while it is set is ignored,
        /// so only one piece is handled at a time.
        /// </summary>
        private MgCastleSchemePiece _currentPiece;
        public class State : IMgStageState
        {
            public List<PieceInfo> PieceInfos { get; set; }
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        { }

        /// <summary>
        /// Entries are added in _pieceGroups order because SetAllPieceGroups pairs PieceInfos[i]
        /// with _pieceGroups[i].
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            var defaultState = new State
            {
                PieceInfos = new List<PieceInfo>()
            };

            for (int i = 0; i < _pieceGroups.Length; i++)
            {
                defaultState.PieceInfos.Add(new PieceInfo
                {
                    CurrentId = _pieceGroups[i].GetStartSlotId,
                    CorrectSlotId = _pieceGroups[i].GetCorrectSlotId
                });
            }

            return defaultState;
        }

        /// <summary>
        /// Pieces are subscribed before the base implementation runs; EndStage undoes this with
        /// UnSubscribeAllPieces.
        /// </summary>
        public override void BeginStage(Action onComplete)
        {
            SubscribeAllPieces();
            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // Hiding stops any drag coroutine and frees every slot; UpdateState then puts each
                // piece back in its slot, which ends a slide, and marks occupied slots busy again
                // from the loaded state.
                StopAllCoroutines();

                foreach (var slot in _slots)
                {
                    slot.IsBusy = false;
                }
            }

            _slotsGroup.DOFade(isVisible ? 1f : 0f,
                TWEEN_TIME).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override void EndStage(Action onComplete)
        {
            UnSubscribeAllPieces();
            base.EndStage(onComplete);
        }

        /// <summary>
        /// True when no piece is outside its correct slot, so an empty PieceInfos list also counts
        /// as won.
        /// </summary>
        public override bool CheckWin()
        {
            return !_state.PieceInfos.Exists(x => x.CurrentId != x.CorrectSlotId);
        }
        
        /// <summary>
        /// Sends every piece to its correct slot and counts the tween callbacks. Only when the last
        /// one arrives is every CurrentId set to its CorrectSlotId and the update and completion
        /// events raised. The coroutine itself yields one frame, so completion comes from the
        /// callbacks; with no piece groups, neither event fires.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            var movedPiecesCount = 0;
            StopAllCoroutines();
            
            foreach (var pieceGroup in _pieceGroups)
            {
                pieceGroup.GetPiece.MoveToCorrectSlot(_slots[pieceGroup.GetPiece.PieceInfo.CorrectSlotId].transform, TWEEN_TIME, () =>
                {
                    movedPiecesCount++;
                    if (movedPiecesCount == _pieceGroups.Length)
                    {
                        foreach (var piece in _state.PieceInfos)
                        {
                            piece.CurrentId = piece.CorrectSlotId;
                        }
                        
                        OnStateUpdate?.Invoke(_state);
                        OnStageCompleted?.Invoke();
                    }
                });
            }
            yield return null;
        }

        /// <summary>
        /// Clearing _currentPiece drops any drag in progress before the pieces are placed again
        /// from the new state.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            _currentPiece = null;
            SetAllPieceGroups();
        }
        private void SubscribeAllPieces()
        {
            foreach (var pieceGroup in _pieceGroups)
            {
                pieceGroup.GetPiece.OnDragStart += () => { CheckStartDrag(pieceGroup.GetPiece); };
                pieceGroup.GetPiece.OnMovementEnd += OnMovementEnd;
            }
        }

        private void UnSubscribeAllPieces()
        {
            foreach (var pieceGroup in _pieceGroups)
            {
                // Assigning null clears every handler on these delegates, not only the ones
                // SubscribeAllPieces added.
                pieceGroup.GetPiece.OnDragStart = null;
                pieceGroup.GetPiece.OnMovementEnd = null;
                pieceGroup.GetPiece.SetAddState(false);
            }
        }

        /// <summary>
        /// The slot's index in _slots becomes the piece's CurrentId, written both to the matching
        /// entry in _state and to the piece's own PieceInfo. If currentSlot is not in _slots, the
        /// index is -1.
        /// </summary>
        private void OnMovementEnd(MgCastleSchemeSlot currentSlot)
        {
            var slotId = Array.FindIndex(_slots, x => x == currentSlot);
            _state.PieceInfos.Find(x => x == _currentPiece.PieceInfo).CurrentId = _currentPiece.PieceInfo.CurrentId = slotId;

            OnStateUpdate?.Invoke(_state);
            
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
            
            _currentPiece = null;
        }
        private void SetAllPieceGroups()
        {
            for (int i = 0; i < _pieceGroups.Length; i++)
            {
                // Each piece is initialised at the slot its CurrentId names, and that slot is
                // marked busy.
                _pieceGroups[i].GetPiece.Init(_state.PieceInfos[i], _slots[_state.PieceInfos[i].CurrentId]);
                _pieceGroups[i].GetPiece.SetAddState(false);
                _slots[_state.PieceInfos[i].CurrentId].IsBusy = true;
            }
        }

        private void CheckStartDrag(MgCastleSchemePiece piece)
        {
            if (_currentPiece != null)
            {
                return;
            }
            
            _currentPiece = piece;
            _currentPiece.SetAddState(true);
            
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_firstClick, false, 1f, 1f);
            
            _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag));
        }
        
        /// <summary>
        /// A release while the game is paused, or below the bottom edge of the last slot (its
        /// centre y minus half its rect height), ends the drag without moving the piece and frees
        /// _currentPiece. Otherwise the piece starts moving and _currentPiece stays set until
        /// OnMovementEnd.
        /// </summary>
        private void EndDrag(DRAGTYPE dragtype = DRAGTYPE.REALDRAG)
        {
            StopCoroutine(_dragCoroutine);

            _currentPiece.SetAddState(false);
            
            if (TimeManager.Pause || Utilities.Helpers.GetMouseWorldPosition2D().y < _slots[^1].transform.position.y - _slots[^1].transform.GetComponent<RectTransform>().rect.height / 2)
            {
                _currentPiece = null;
                return;
            }

            _currentPiece.StartMovementCoroutine(_pieceMovementSpeed);

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_secondClick, false, 1f, 1f);
        }

        /// <summary>
        /// Passed to the drag coroutine as its update callback; its empty body means the stage does
        /// no work on drag updates.
        /// </summary>
        private void UpdateDragPosition(DRAGTYPE dragtype = DRAGTYPE.REALDRAG)
        { }
    }
}
