/*
 * Runs a drag-to-place puzzle in which each piece reports the end of a drag along with whether it
 * landed correctly. A correct drop marks the piece's slot, counts it and moves it onto its target
 * before the win check. UpdateState rebuilds the count from the Slots flags, and SetCorrectPuzzle
 * raises both. The stage is won when the count equals the number of pieces.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.WhosNext
{
    public class MgWhosNextPuzzleStage : AMgStageController<MgWhosNextPuzzleStage.State>
    {
        public override event Action OnStageFailed = () => { };
        
        [SerializeField] private PuzzleImage[] _puzzles;
        [SerializeField] private CanvasGroup _puzzlesGroup;
        [SerializeField] private CanvasGroup _puzzlesInPlaceGroup;
        [SerializeField] private AudioClip _startDragSfx;
        [SerializeField] private AudioClip _stopDragSfx;
        [SerializeField] private AudioClip _correctDropSfx;

        /// <summary>
        /// CheckWin compares this count with _puzzles.Length.
        /// </summary>
        private int _correctPuzzles;

        /// <summary>
        /// These are world positions captured in Init, and UpdateState sends unplaced pieces back
        /// to them.
        /// </summary>
        private Vector3[] _puzzlesDefaultPosition;

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;

        public override void Init()
        {
            _puzzlesDefaultPosition = new Vector3[_puzzles.Length];
            for (int i = 0; i < _puzzles.Length; i++)
            {
                var puzzle = _puzzles[i];
                _puzzlesDefaultPosition[i] = puzzle.transform.position;

                puzzle.Init();
                // Id is the piece's index in _puzzles, and SetCorrectPuzzle uses it to index both
                // Slots and _puzzles.
                puzzle.Id = i;
                puzzle.OnBeginDrag += OnPuzzleBeginDrag;
                puzzle.OnEndDrag += OnPuzzleEndDrag;
            }
        }

        private void OnPuzzleBeginDrag(APuzzleBase piece)
        {
            AudioSystem.Instance.PlayEffectSound(_startDragSfx);
        }

        private void OnPuzzleEndDrag(APuzzleBase piece, bool isCorrect)
        {
            AudioSystem.Instance.PlayEffectSound(_stopDragSfx);
            
            if (isCorrect)
            {
                SetCorrectPuzzle(piece.Id, () =>
                {
                    // This runs after the 0.25 s move, so completion waits for the piece to land.
                    if (!CheckWin())
                    {
                        return;
                    }

                    OnStageCompleted?.Invoke();
                });
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                Slots = new bool[_puzzles.Length]
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            _correctPuzzles = 0;

            for (int i = 0; i < _puzzles.Length; i++)
            {
                var isCorrect = _state.Slots[i];
                var puzzle = _puzzles[i];

                // Placed pieces sit under the in-place group at their target and stop taking
                // clicks, while the others return to the loose group at their start.
                puzzle.transform.SetParent(isCorrect ? _puzzlesInPlaceGroup.transform : _puzzlesGroup.transform);
                puzzle.transform.position = isCorrect ? puzzle.TargetCollider.transform.position : _puzzlesDefaultPosition[i];
                puzzle.SetClickable(!isCorrect);

                if (isCorrect)
                {
                    _correctPuzzles++;
                }
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            var endValue = isVisible ? 1f : 0f;
            var sequence = DOTween.Sequence();

            sequence.Append(_puzzlesGroup.DOFade(endValue, 0.5f));
            sequence.Join(_puzzlesInPlaceGroup.DOFade(endValue, 0.5f));

            // Without a callback the fade still runs, just with nothing attached to its end.
            if (onComplete != null)
            {
                sequence.OnComplete(onComplete.Invoke);
            }
        }

        public override bool CheckWin()
        {
            return _correctPuzzles == _puzzles.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _puzzles.Length; i++)
            {
                var puzzle = _puzzles[i];
                // Only pieces not yet in their slot are placed here; placed ones are left, so each
                // piece counts once and CheckWin then sees all of them.
                if (!puzzle.IsColliderDisabled)
                {
                    SetCorrectPuzzle(i);
                    puzzle.SetClickable(false);
                }
            }


            // Half a second outlasts the 0.25 s placement moves started above.
            yield return new WaitForSeconds(0.5f);

            if (!CheckWin())
            {
                yield break;
            }

            OnStageCompleted?.Invoke();
        }

        private void SetCorrectPuzzle(int index, Action onCompleteMove = null)
        {
            AudioSystem.Instance.PlayEffectSound(_correctDropSfx);
            
            _state.Slots[index] = true;
            // The count and the state change immediately, and only the reparenting and
            // onCompleteMove wait for the move.
            _correctPuzzles++;
            OnStateUpdate?.Invoke(_state);

            var puzzle = _puzzles[index];
            puzzle.MoveToTarget(() =>
            {
                // Reparenting with world positions kept leaves the piece where the move ended.
                puzzle.transform.SetParent(_puzzlesInPlaceGroup.transform, true);
                onCompleteMove?.Invoke();
            }, 0.25f);
        }

        public class State : IMgStageState
        {
            public bool[] Slots;
        }
    }
}
