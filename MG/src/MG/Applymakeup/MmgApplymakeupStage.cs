/*
 * Tracks one completion flag per drag object, in the same order as the drag object list, and wins
 * when every flag is set. Drag objects report success through SetDragDropEventDone. Each object
 * can list others that it blocks, and a drag object is enabled only while it is neither complete
 * nor blocked. UpdateState, reset and the completion handler recompute that.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using MG.Base;
using UnityEngine;
using DG.Tweening;

namespace MG.Applymakeup
{
    public class MmgApplymakeupStage : AMgStageController<MmgApplymakeupStage.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override event Action OnStageFailed = delegate{};

        [SerializeField] private List<DragObjectApplymakeup> _dragObjectApplymakeups;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private List<ActionStep> _resetSteps;

        public class State : IMgStageState
        {
            public bool[] ApplymakeupState;
        }
        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }

        /// <summary>
        /// Returns true for an empty flag array, so a stage with no drag objects counts as won.
        /// </summary>
        public override bool CheckWin()
        {
            bool result = true;

            for (int i = 0; i < _state.ApplymakeupState.Length; i++)
            {
                if (_state.ApplymakeupState[i] == false)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
        }

        /// <summary>
        /// Flag i belongs to the object at index i of the list, which the IndexOf lookups rely on.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            State state = new State();

            state.ApplymakeupState = new bool[_dragObjectApplymakeups.Count];

            for (int i = 0; i < state.ApplymakeupState.Length; i++)
            {
                state.ApplymakeupState[i] = false;
            }
            
            return state;
        }

        public override void Init()
        {
            for (int i = 0; i < _dragObjectApplymakeups.Count; i++)
            {
                _dragObjectApplymakeups[i].Init(this);
            }
        }

        /// <summary>
        /// Fading out refreshes which drag objects are enabled from the stored state, then runs the
        /// reset steps, which receive onComplete. Fading in only calls onComplete after the 0.5 s
        /// fade.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup.DOFade(isVisible ? 1 : 0, 0.5f).OnComplete(() =>
            {
                if (isVisible == false)
                {
                    for (int i = 0; i < _dragObjectApplymakeups.Count; i++)
                    {
                        _dragObjectApplymakeups[i].UpdateState(
                            !_state.ApplymakeupState[i] && !IsDragObjectBlocked(_dragObjectApplymakeups[i]));
                    }
                    Executor.Execute(_resetSteps, gameObject, onComplete);
                }
                else
                {
                    onComplete?.Invoke();
                }
            });
        }

        /// <summary>
        /// Marks every object done and reports it, then behind a fade out and back in puts each
        /// object into its finished state.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _state.ApplymakeupState.Length; i++)
            {
                _state.ApplymakeupState[i] = true;
            }
            
            OnStateUpdate?.Invoke(_state);
            bool isWaitSteps = true;

            // Each WaitWhile polls the flag that the tween's completion callback clears.
            _canvasGroup.DOFade(0, 0.5f).OnComplete(() => { isWaitSteps = false; });
            yield return new WaitWhile(() => isWaitSteps == true);

            for (int i = 0; i < _dragObjectApplymakeups.Count; i++)
            {
                _dragObjectApplymakeups[i].UpdateState(true);
                _dragObjectApplymakeups[i].LoadCorrectDropSteps();
            }

            isWaitSteps = true;

            _canvasGroup.DOFade(1, 0.5f).OnComplete(() => { isWaitSteps = false; });
            yield return new WaitWhile(() => isWaitSteps == true);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }


            yield return null;
        }

        /// <summary>
        /// Restoring a state also replays the correct drop result for every object already done, so
        /// a loaded state shows the finished work.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;

            for (int i = 0; i < _dragObjectApplymakeups.Count; i++)
            {
                _dragObjectApplymakeups[i].UpdateState(!_state.ApplymakeupState[i] && !IsDragObjectBlocked(_dragObjectApplymakeups[i]));
                if (_state.ApplymakeupState[i] == true)
                {
                    _dragObjectApplymakeups[i].LoadCorrectDropSteps();
                }
            }
        }

        public void SetDragDropEventDone(DragObjectApplymakeup dragObjectApplymakeup)
        {
            // IndexOf returns -1 for an object not in the list, and that index throws on the
            // array.
            _state.ApplymakeupState[_dragObjectApplymakeups.IndexOf(dragObjectApplymakeup)] = true;
            OnStateUpdate?.Invoke(_state);

            // Only the objects this one was blocking are refreshed, since its completion can only
            // unblock those; each still stays blocked while another incomplete object lists it.
            foreach (DragObjectApplymakeup extraDrag in dragObjectApplymakeup.BlockDragObject)
            {
                extraDrag.UpdateState(!IsDragObjectComplete(extraDrag) && !IsDragObjectBlocked(extraDrag));
            }

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public bool IsDragObjectComplete(DragObjectApplymakeup dragObjectApplymakeup)
        {
            return _state.ApplymakeupState[_dragObjectApplymakeups.IndexOf(dragObjectApplymakeup)];
        }

        /// <summary>
        /// Blocked while any incomplete object lists it. If A and B both block C, C stays disabled
        /// after A is done until B is done too. The break only leaves the inner search.
        /// </summary>
        public bool IsDragObjectBlocked(DragObjectApplymakeup dragObjectApplymakeup)
        {
            bool isBlocked = false;

            for (int i = 0; i < _dragObjectApplymakeups.Count; i++)
            {
                if (!IsDragObjectComplete(_dragObjectApplymakeups[i]))
                {
                    for (int k = 0; k < _dragObjectApplymakeups[i].BlockDragObject.Count; k++)
                    {
                        if (_dragObjectApplymakeups[i].BlockDragObject[k] == dragObjectApplymakeup)
                        {
                            isBlocked = true;
                            break;
                        }
                    }
                }
            }

            return isBlocked;
        }
    }
}
