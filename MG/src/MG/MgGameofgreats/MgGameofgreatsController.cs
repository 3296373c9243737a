/*
 * Runs a puzzle where pieces must be moved to their correct cells in a fixed order. Init
 * subscribes to every piece's select and move events and every cell's click. A selected piece
 * shows its moves, a clicked cell moves the selected piece there, and Check counts correct moves
 * in State.Count. Only the next piece in _rightMoves reaching its correct cell advances the count;
 * any other move fails the stage, and the stage is won when the count equals the list length.
 * UpdateState rebuilds the board from the count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.MgGameofgreats
{
    public class MgGameofgreatsController : AMgStageController<MgGameofgreatsController.State>
    {
        [SerializeField]
        private List<Figurine> _figurines = new List<Figurine>();
        /// <summary>
        /// The required order of moves: a piece's index here is the move number at which it must be
        /// played.
        /// </summary>
        [SerializeField]
        private List<Figurine> _rightMoves = new List<Figurine>();
        [SerializeField]
        private List<Cell> _map = new List<Cell>();
        [SerializeField]
        private List<ActionStep> _onReset;
        [SerializeField]
        private CanvasGroup _canvasGroup;

        private Figurine _selected;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (var figurine in _figurines)
            {
                figurine.Init();
                figurine.OnMakeAMove += Check;
                figurine.OnSelect += Select;
            }

            foreach (var cell in _map)
            {
                cell.Init();
                cell.OnClick += Move;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                Count = 0
            };
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Clears any highlight first, then fades the board; when hiding, the reset action
            // steps run before onComplete.
            if (_selected != null)
                _selected.ShowPosibleMoves(false, () => _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f)
                        .OnComplete(() =>
                        {
                            if (!isVisible)
                                Executor.Execute(_onReset, null, () => onComplete?.Invoke());
                            else
                                onComplete?.Invoke();
                        }));
            else
                _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f)
                        .OnComplete(() =>
                        {
                            if (!isVisible)
                                Executor.Execute(_onReset, null, () => onComplete?.Invoke());
                            else
                                onComplete?.Invoke();
                        });
        }
        public override bool CheckWin()
        {
            // The stage is won when every required move has been made, for example 3 of 3.
            return _state.Count == _rightMoves.Count;
        }

        public override IEnumerator Skip(bool isChained)
        {
            var isAnimationPlaying = false;

            if (_selected != null)
                _selected.ShowPosibleMoves(false);

            // Skip plays only the remaining moves, from index Count on, one at a time; each
            // MakeAMove reports back through Check, which advances Count.
            for (int i = 0; i < _rightMoves.Count; i++)
                if (i >= _state.Count)
                {
                    isAnimationPlaying = true;
                    _rightMoves[i].MakeAMove(_rightMoves[i].RightMove, () => isAnimationPlaying = false);

                    yield return new WaitWhile(() => isAnimationPlaying);
                }
        }

        public override void UpdateState(State state)
        {
            _state = state;

            if (_selected != null)
            {
                // The piece is activated while its highlight is cleared, so the coroutine in
                // ShowPosibleMoves can run, and its earlier active state is restored afterwards.
                var isActive = _selected.gameObject.activeSelf;
                _selected.gameObject.SetActive(true);
                _selected.ShowPosibleMoves(false, () =>
                {
                    _selected.gameObject.SetActive(isActive);
                    _selected = null;
                });
            }

            // All pieces return to start, then the first Count pieces of _rightMoves jump to their
            // targets; for example, Count 2 places the first two.
            foreach (var figurine in _figurines)
                figurine.SetStartPosition();

            for (int i = 0; i < _rightMoves.Count; i++)
                if (i < _state.Count)
                    _rightMoves[i].SetWinPosition();
        }

        private void Check(Figurine current, bool isRightMove)
        {
            if (_rightMoves.Contains(current))
            {
                // For example, with _rightMoves [A, B] and Count 0, moving B fails even on its
                // correct cell, since its index 1 is not 0.
                var mostRightIndex = _rightMoves.FindIndex(x => x == current);

                if (mostRightIndex == _state.Count && isRightMove)
                {
                    _state.Count++;

                    OnStateUpdate?.Invoke(_state);

                    if (CheckWin())
                    {
                        foreach (var figurine in _figurines)
                            figurine.SetInput(false);

                        OnStageCompleted?.Invoke();
                    }
                }
                else
                    OnStageFailed?.Invoke();
            }
            else
                OnStageFailed?.Invoke();
        }

        private void Select(Figurine current)
        {
            if (_selected != null)
            {
                // The lock is held while the old highlight clears and the new one shows; clicking
                // the same piece again only deselects it.
                LockController.Instance.Lock(this);

                _selected.ShowPosibleMoves(false, () =>
                 {
                     if (_selected != current)
                     {
                         _selected = current;
                         _selected.ShowPosibleMoves(true, () => LockController.Instance.UnLock(this));
                     }
                     else
                     {
                         _selected = null;
                         LockController.Instance.UnLock(this);
                     }
                 });
            }
            else
            {
                // With nothing selected, the clicked piece is selected and its moves shown; the
                // highlight's own 0.3 s lock covers this case.
                if (_selected != current)
                {
                    _selected = current;
                    _selected.ShowPosibleMoves(true);
                }
            }
        }

        private void Move(Cell current)
        {
            // Cell clicks with no selected piece are ignored; the lock is held until the move's
            // animations finish.
            if (_selected != null)
            {
                LockController.Instance.Lock(this);

                _selected.MakeAMove(current, () =>
                {
                    _selected = null;
                    LockController.Instance.UnLock(this);
                });
            }
        }


        /// <summary>
        /// Only the number of correct moves made so far is stored.
        /// </summary>
        public class State : IMgStageState
        {
            public int Count;
        }
    }
}
