/*
 * Runs a slot-and-piece arrangement puzzle in which each slot holds one piece, and the stage is
 * won when every slot's X and Y indices equal those of the piece it holds. The saved state is a
 * list whose entry i is the index in _setPieces of the piece held by _setSlots[i]. SetState
 * rebuilds that list from the slots and publishes it, and BeginStage and UpdateState apply it back
 * by snapping pieces onto slot positions. Init must run first so the piece manager, pieces and
 * slots can reach this stage. SwapComplete is the entry point after each move, and Skip plays a
 * fixed solve animation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using MG.Base;

namespace DorvaFen.mmg_curiosities.Scripts
{
    public class MmgCuriositiesStage : AMgStageController<MmgCuriositiesStage.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Entry i is an index into _setPieces for the piece in _setSlots[i]; for example [2,
            /// 0, 1] puts piece 2 in slot 0. An empty list, which is the default, leaves the scene
            /// layout as it is.
            /// </summary>
            public List<int> piecePlacement;
        }

        /// <summary>
        /// Static, so it is shared by every instance; SwapComplete raises it after each swap
        /// whether or not the puzzle is solved.
        /// </summary>
        public static Action OnSwapComplete;

        [Header("Managers")] [SerializeField] private PieceManager _setPieceManager;

        [SerializeField] [Header("Containers")]
        private List<Slot> _setSlots;

        [SerializeField] private List<Piece> _setPieces;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        /// <summary>
        /// Starts with an empty handler, so the event is not null before anyone subscribes.
        /// </summary>
        public override event Action OnStageFailed = () => { };

        public PieceManager SetPieceManager => _setPieceManager;

        public override void Init()
        {
            //Setting Managers' inner references
            _setPieceManager.SetStage = this;

            foreach (Piece piece in _setPieces)
            {
                piece.SetStage = this;
            }

            foreach (Slot slot in _setSlots)
            {
                slot.SetStage = this;
            }

            
        }

        public override IMgStageState GetDefaultState()
        {
            return new State() { piecePlacement = new List<int>() };
        }

        public override void BeginStage(Action onComplete)
        {
            gameObject.SetActive(true);

            for (int i = 0; i < _state.piecePlacement.Count; i++)
            {
                // Pieces are placed instantly at the slot's local position, with no tween.
                _setSlots[i].HeldPiece = _setPieces[_state.piecePlacement[i]];
                _setSlots[i].HeldPiece.transform.localPosition = _setSlots[i].transform.localPosition;
            }

            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Every slot goes back to its InitialPiece with a one-second tween, and SetState saves
            // the new arrangement at once rather than after the tween ends.
            foreach (Slot slot in _setSlots)
            {
                slot.HeldPiece = slot.InitialPiece;
                slot.HeldPiece.transform.DOLocalMove(slot.transform.localPosition, 1).SetEase(Ease.InOutSine);
            }

            SetState();

            if (onComplete != null)
            {
                onComplete();
            }
        }

        public override void EndStage(Action onComplete)
        {
            foreach (Slot slot in _setSlots)
            {
                slot.InputEnabled = false;
            }

            gameObject.SetActive(false);
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            foreach (Slot slot in _setSlots)
            {
                // Fails on the first slot whose held piece has a different X or Y index.
                if (slot.XIndex != slot.HeldPiece.XIndex || slot.YIndex != slot.HeldPiece.YIndex)
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // StageComplete gives every slot its CorrectPiece and tweens it over one second.
            // SetState saves the solved layout right away, and the 1.5 s wait lets the tweens
            // finish before completion is raised.
            StageComplete();
            SetState();

            yield return new WaitForSeconds(1.5f);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _state.piecePlacement.Count; i++)
            {
                _setSlots[i].HeldPiece = _setPieces[_state.piecePlacement[i]];
                _setSlots[i].HeldPiece.transform.localPosition = _setSlots[i].transform.localPosition;
            }
        }

        //Since stage completion shall be the same always, it's like an animation. if we look at the code with this vision, it makes sense.
        private void StageComplete()
        {
            foreach (Slot slot in _setSlots)
            {
                slot.HeldPiece = slot.CorrectPiece;
                slot.HeldPiece.transform.DOMove(slot.transform.position, 1).SetEase(Ease.InOutSine);
            }
        }

        public void SwapComplete()
        {
            // The state is published before the win check, so listeners already hold the solved
            // layout when OnStageCompleted fires.
            SetState();
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }

            OnSwapComplete?.Invoke();
        }

        private void SetState()
        {
            //This is a new list
            _state.piecePlacement = new List<int>(_setSlots.Count);
            foreach (Slot slot in _setSlots)
            {
                // Stores the position in _setPieces of the held piece, matched by reference.
                _state.piecePlacement.Add(_setPieces.FindIndex(x => x == slot.HeldPiece));
            }

            OnStateUpdate?.Invoke(_state);
        }
    }
}
