/*
 * Runs a lock-picking puzzle: a picklock moves between fixed positions, one per lockpart, and each
 * touch plays step lists through Executor. A lockpart is done once its touch counter reaches
 * NumberOfNeededTouches, and lockparts must be finished in ClickOrderIndex order. A touch out of
 * order undoes every lockpart and clears all counters. State keeps the counters and the picklock
 * position, _currentClickOrderIndex is rebuilt from the counters, and every animated action holds
 * LockController until its steps finish.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Breakinglock3
{
    public class MmgBreakinglock3Stage : AMgStageController<MmgBreakinglock3Stage.State>
    {
        [Header("Picklock")]
        [SerializeField] private Transform _picklock;
        /// <summary>
        /// The picklock starts at the last entry, which GetDefaultState uses as the default
        /// position and reset moves back to.
        /// </summary>
        [SerializeField, Tooltip("Coordinates of picklock for each lockpart.")] private Vector2[] _picklockPositions;
        [SerializeField] private List<ActionStep> _picklockSteps;
        [SerializeField] private float _picklockSideMoveTime = 0.3f;

        [Header("Lockparts")] 
        [SerializeField] private Lockpart[] _lockparts;

        /// <summary>
        /// The number of lockparts completed in the current attempt. A touch is in order only when
        /// this equals the touched lockpart's ClickOrderIndex.
        /// </summary>
        private int _currentClickOrderIndex;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                LockpartsTouchCounter = new int[_lockparts.Length],
                PicklockPosition = _picklockPositions.Length - 1
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            _picklock.localPosition = _picklockPositions[_state.PicklockPosition];

            // This index is not saved in State, so it is recounted from the completed lockparts.
            _currentClickOrderIndex = 0;
            for (var i = 0; i < _state.LockpartsTouchCounter.Length; i++)
            {
                if (_state.LockpartsTouchCounter[i] == _lockparts[i].NumberOfNeededTouches)
                {
                    // Each completed lockpart's touch steps go to Executor.Load.
                    Executor.Load(_lockparts[i].OnPicklockTouchSteps);
                    _currentClickOrderIndex++;
                }
            }
        }

        #region Input Actions

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                var touchedLockpartsIndexes = new List<int>();
                
                for (var i = 0; i < _state.LockpartsTouchCounter.Length; i++)
                {
                    if (_state.LockpartsTouchCounter[i] == _lockparts[i].NumberOfNeededTouches)
                    {
                        touchedLockpartsIndexes.Add(i);
                    }
                }

                if (touchedLockpartsIndexes.Count == 0)
                {
                    TryResetPicklock();
                    return;
                }

                // The loop starts at 1 because entry 0 runs last with the callback. Only that
                // lockpart's reset is awaited before the picklock returns.
                for (var i = 1; i < touchedLockpartsIndexes.Count; i++)
                {
                    Executor.Execute(_lockparts[touchedLockpartsIndexes[i]].ResetSteps);
                }

                Executor.Execute(_lockparts[touchedLockpartsIndexes[0]].ResetSteps, 
                    null, TryResetPicklock);
            }
            else
                onComplete?.Invoke();
            
            void TryResetPicklock()
            {
                // The picklock is already at its start position, so there is nothing to animate.
                // This helper moves only the transform and leaves _state.PicklockPosition
                // unchanged.
                if (_state.PicklockPosition == _picklockPositions.Length - 1)
                {
                    onComplete?.Invoke();
                    return;
                }

                _picklock.DOLocalMove(_picklockPositions[_picklockPositions.Length - 1], 
                    _picklockSideMoveTime).OnComplete(() => { onComplete?.Invoke(); });
            }
        }

        public override bool CheckWin()
        {
            for (var i = 0; i < _state.LockpartsTouchCounter.Length; i++)
            {
                if (_state.LockpartsTouchCounter[i] != _lockparts[i].NumberOfNeededTouches)
                    return false;
            }

            return true;
        }

        #endregion

        #region Coroutine Methods

        public override System.Collections.IEnumerator Skip(bool isChained)
        {
            var notTouchedLockpartsIndexes = new List<int>();
            
            for (var i = 0; i < _state.LockpartsTouchCounter.Length; i++)
            {
                if (_state.LockpartsTouchCounter[i] != _lockparts[i].NumberOfNeededTouches)
                {
                    notTouchedLockpartsIndexes.Add(i);
                    _state.LockpartsTouchCounter[i] = _lockparts[i].NumberOfNeededTouches;
                }
            }
            
            OnStateUpdate?.Invoke(_state);
            
            // Same pattern as reset: only the first unfinished lockpart's steps carry the callback
            // that checks the win.
            for (var i = 1; i < notTouchedLockpartsIndexes.Count; i++)
            {
                Executor.Execute(_lockparts[notTouchedLockpartsIndexes[i]].OnPicklockTouchSteps);
            }
            
            Executor.Execute(_lockparts[notTouchedLockpartsIndexes[0]].OnPicklockTouchSteps, 
                null, () =>
                {
                    if (CheckWin())
                    {
                        OnStageCompleted?.Invoke();
                    }
                });

            yield return null;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Rejects moves past either end. With 4 positions, picklock at 3 and direction 1,
        /// positionIndex is 4, which equals the length, so input is unlocked and nothing moves.
        /// </summary>
        public void MovePicklock(int direction)
        {
            LockController.Instance.Lock(this);
            
            var positionIndex = _state.PicklockPosition + direction;
            if (positionIndex < 0 || positionIndex == _picklockPositions.Length)
            {
                LockController.Instance.UnLock(this);
                return;
            }

            _picklock.DOLocalMove(_picklockPositions[positionIndex], _picklockSideMoveTime)
                .OnComplete(() =>
                {
                    // The position is stored only after the move tween completes, so the state
                    // never points ahead of the visible picklock.
                    _state.PicklockPosition = positionIndex;
                    
                    OnStateUpdate?.Invoke(_state);
                    
                    LockController.Instance.UnLock(this);
                });
        }

        public void TryLockpart()
        {
            LockController.Instance.Lock(this);
            
            var picklockPosition = _state.PicklockPosition;
            
            var isCorrectOrderClick = false;
            // Example: after one lockpart is finished, only the lockpart with ClickOrderIndex 1
            // counts as in order.
            if (_currentClickOrderIndex == _lockparts[picklockPosition].ClickOrderIndex)
                isCorrectOrderClick = true;
            
            // The picklock steps play on every touch, even when the lockpart is already complete.
            Executor.Execute(_picklockSteps);

            if (_state.LockpartsTouchCounter[picklockPosition] < _lockparts[picklockPosition].NumberOfNeededTouches)
                ExecuteLockpartSteps(picklockPosition, isCorrectOrderClick);
            else
                LockController.Instance.UnLock(this);
        }

        /// <summary>
        /// Example: A (order 0, needs 2) and B (order 1, needs 1). The first touch on A plays A's
        /// reset and sets its counter to 1. The second touch leaves A set, its counter becomes 2
        /// and the order index becomes 1. Touching B then completes the puzzle.
        /// </summary>
        private void ExecuteLockpartSteps(int lockpartIndex, bool isCorrectOrderClick)
        {
            Executor.Execute(_lockparts[lockpartIndex].OnPicklockTouchSteps, 
                    null, UpdateTouchCounter);

            void UpdateTouchCounter()
            {
                // An in-order touch that completes the lockpart skips the reset steps, so the
                // lockpart stays set.
                if (isCorrectOrderClick && 
                    _state.LockpartsTouchCounter[lockpartIndex] + 1 ==
                        _lockparts[lockpartIndex].NumberOfNeededTouches)
                {
                    UpdateTouchCounterHelp();
                    
                    return;
                }

                //если текущий щелчок неверный
                if (!isCorrectOrderClick)
                {
                    for (int i = 0; i < _lockparts.Length; i++)
                    {
                        if (_state.LockpartsTouchCounter[i] == _lockparts[i].NumberOfNeededTouches)
                            Executor.Execute(_lockparts[i].ResetSteps);
                    }

                }

                // Runs after an in-order touch that does not complete the lockpart, and after any
                // out-of-order touch. The counter changes only after these reset steps end.
                Executor.Execute(_lockparts[lockpartIndex].ResetSteps, null, UpdateTouchCounterHelp);
            }

            void UpdateTouchCounterHelp()
            {
                //если неверный щелчок, гнутильщики начинают заново
                if (!isCorrectOrderClick)
                {
                    // An out-of-order touch clears the counters of every lockpart, not only the
                    // touched one.
                    _state.LockpartsTouchCounter = new int[_lockparts.Length];
                    _currentClickOrderIndex = 0;
                }
                else
                {
                    _state.LockpartsTouchCounter[lockpartIndex]++;
                    // Completing a lockpart advances the order index, so the lockpart with the
                    // next ClickOrderIndex is accepted.
                    if (_state.LockpartsTouchCounter[lockpartIndex] == _lockparts[lockpartIndex].NumberOfNeededTouches)
                        _currentClickOrderIndex++;
                }

                OnStateUpdate?.Invoke(_state);
                // Input is released before the win check, so OnStageCompleted subscribers run with
                // the lock already free.
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }
        }

        #endregion

        public class State : IMgStageState
        {
            /// <summary>
            /// One counter per lockpart, matched by index to _lockparts.
            /// </summary>
            public int[] LockpartsTouchCounter;
            public int PicklockPosition;
        }

        [Serializable]
        public class Lockpart
        {
            public int NumberOfNeededTouches = 1;
            /// <summary>
            /// The value _currentClickOrderIndex must have when this lockpart is touched. That
            /// index counts finished lockparts, so the first lockpart in order uses 0.
            /// </summary>
            public int ClickOrderIndex;
            public List<ActionStep> OnPicklockTouchSteps;
            public List<ActionStep> ResetSteps;
        }
    }
}
