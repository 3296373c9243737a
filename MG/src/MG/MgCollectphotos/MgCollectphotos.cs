/*
 * Runs a photo-swapping puzzle stage in which elements sit in slot controllers and clicking two of
 * them swaps their places until every slot reports complete. Init wires each slot's change event
 * and each element's click event into this manager. Clicks flow through SelectElement, and each
 * change a slot reports is written into the shared State by ElementChange and published through
 * OnStateUpdate. ElementChange, SelectElement and Skip write into _state, which UpdateState
 * assigns and uses to rebuild the layout instantly from saved IDs. Skip animates each misplaced
 * element into its expected position, one swap at a time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using System.Collections;

namespace MG.MgCollectphotos
{
    /// <summary>
    /// This class shows how to create managers for a multi-state.
    /// </summary>
    public class MgCollectphotos : AMgStageController<MgCollectphotos.State>
    {
        /// <summary>
        /// State data. Will be supplied as "state" property in case of a stage change.
        /// Use this to stop and restore puzzle progression, preserving the progress.
        /// </summary>
        public class State : IMgStageState
        {
            /// <summary>
            /// Element IDs per slot: the outer index follows the order of _slots, the inner index
            /// follows each slot's Elements order; for example [[3,1],[0,2]] means the first slot
            /// holds IDs 3 then 1.
            /// </summary>
            public List<List<int>> Slots;

            /// <summary>
            /// ID of the element picked as the first of a pair, or -1 when nothing is picked.
            /// </summary>
            public int Selected;

            /// <summary>
            /// Once true, restoring this state through UpdateState starts Skip again.
            /// </summary>
            public bool IsSkipped;
        }
        
        /// <summary>
        /// The order of slots here fixes the outer index into State.Slots.
        /// </summary>
        [SerializeField]
        private List<SlotController> _slots = new List<SlotController>();

        /// <summary>
        /// Swapping elements are reparented here while they animate, then put back under their
        /// previous parents.
        /// </summary>
        [SerializeField]
        private Transform _swapLayer;

        [SerializeField]
        private CanvasGroup _alpha;

        [SerializeField]
        private AudioClip _swapSound;
        
        /// <summary>
        /// The first clicked element, waiting for a partner; null when no element is picked.
        /// </summary>
        private SlotElement _selected;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };
        public override event Action OnStageCompleted;

        /// <summary>
        /// Initialize manager, do necessary actions for loading.
        /// </summary>
        public override void Init()
        {
            for(int i = 0; i < _slots.Count; i++)
            {
                _slots[i].OnElementChange += ElementChange;
                for(int j = 0; j < _slots[i].Elements.Count; j++)
                {
                    // Each element runs its own Init before its click handler is attached.
                    _slots[i].Elements[j].ContainedElement.Init();
                    _slots[i].Elements[j].ContainedElement.SelectElement += SelectElement;
                }
            }
        }

        /// <summary>
        /// Called from main game manager if state is not provided, and default one is needed.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            // Selected starts at -1, meaning no element is picked.
            var state = new State
            {
                Slots = new List<List<int>>(),
                Selected = -1
            };
            for(int i = 0; i < _slots.Count; i++)
            {
                state.Slots.Add(new List<int>());
                for(int j = 0; j < _slots[i].Elements.Count; j++)
                {
                    // The default layout puts each element's StartID at its position, so StartIDs
                    // 3,1 and 0,2 produce Slots [[3,1],[0,2]].
                    state.Slots[i].Add(_slots[i].Elements[j].StartID);
                }
            }
            return state;
        }

        /// <summary>
        /// Call to set visible (true)/invisible (false), when game is going to restart.
        /// </summary>
        /// <param name="isVisible">If so, true.</param>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Fades the whole stage over 0.3 seconds; onComplete may be null and is invoked only
            // after the tween finishes.
            _alpha.DOFade(isVisible ? 1 : 0, 0.3f).OnComplete(() => onComplete?.Invoke());
        }

        /// <summary>
        /// Call to check if the game is complete, and win event should be thrown.
        /// </summary>
        /// <returns>If so, true.</returns>
        public override bool CheckWin()
        {
            // Returns false at the first incomplete slot; with no slots at all the result is true.
            for(int i = 0; i < _slots.Count; i++)
            {
                if(!_slots[i].IsComplete())
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Skip current puzzle, resolving it.
        /// </summary>
        /// <param name="isChained">If true, next skip will be called.</param>
        public override IEnumerator Skip(bool isChained)
        {
            // The lock is held through every swap and the win check, and is released only at the
            // end.
            LockController.Instance.Lock(this);
            // The flag is set and published first, so a state saved mid-skip resumes the skip
            // through UpdateState.
            _state.IsSkipped = true;
            OnStateUpdate?.Invoke(_state);

            bool isSkipPlayed = false;

            for(int i = 0; i < _slots.Count; i++)
            {
                for(int j = 0; j < _slots[i].Elements.Count; j++)
                {
                    // Positions that already hold their ExpectedID are left alone. Otherwise the
                    // element carrying that ID is found wherever it sits and the two trade places,
                    // so each step settles one position.
                    if (_slots[i].Elements[j].ContainedElement.ID != _slots[i].Elements[j].ExpectedID)
                    {
                        var other = FindSlotControllerByElementID(_slots[i].Elements[j].ExpectedID);
                        int determinedIndex = other.Elements.FindIndex(x => x.ContainedElement.ID == _slots[i].Elements[j].ExpectedID);
                        var first = other.Elements[determinedIndex].ContainedElement;
                        var second = _slots[i].Elements[j].ContainedElement;
                        var firstParant = first.transform.parent;
                        var secondParant = second.transform.parent;
                        first.transform.SetParent(_swapLayer);
                        second.transform.SetParent(_swapLayer);
                        // The flag is set before the swap call, so a completion callback that runs
                        // at once clears it and the wait below is skipped.
                        isSkipPlayed = true;
                        other.SwapElement(first, second);
                        _slots[i].SwapElement(second, first, () =>
                        {
                            other.ResetInputElements();
                            _slots[i].ResetInputElements();
                            first.transform.SetParent(firstParant);
                            second.transform.SetParent(secondParant);
                            isSkipPlayed = false;
                        });
                        // Waits for this swap's animation to finish before scanning further,
                        // because later lookups read the updated Elements.
                        if(isSkipPlayed)yield return new WaitWhile(() => isSkipPlayed);
                    }
                }
            }

            // Completion is raised only if every slot reports complete after the swaps.
            if (CheckWin()) OnStageCompleted?.Invoke();

            LockController.Instance.UnLock(this);
            yield return null;
        }

        /// <summary>
        /// Set new state - serves for saving / restoring purposes.
        /// </summary>
        public override void UpdateState(State state)
        {
            // For each position in saved order, the element with the saved ID is taken from
            // whichever slot holds it and swapped in without animation, so earlier positions are
            // settled before later ones. Every saved ID must exist in some slot, and the saved
            // lists must match the slot and element counts.
            _state = state;
            for(int i = 0; i < _slots.Count; i++)
            {
                for(int j = 0; j < _slots[i].Elements.Count; j++)
                {
                    var other = FindSlotControllerByElementID(_state.Slots[i][j]);
                    int determinedIndex = other.Elements.FindIndex(x => x.ContainedElement.ID == _state.Slots[i][j]);
                    var first = other.Elements[determinedIndex].ContainedElement;
                    var second = _slots[i].Elements[j].ContainedElement;
                    other.FastSwapElement(first, second);
                    _slots[i].FastSwapElement(second, first);
                }
                _slots[i].ResetInputElements();
            }
            if (CheckWin()) OnStageCompleted?.Invoke();
            if (_state.IsSkipped)
            {
                // A state saved mid-skip restarts the skip, which moves only elements still away
                // from their ExpectedID.
                Executor.Instance.StartCoroutine(Skip(IsSkippableInChain));
            }
        }

        /// <summary>
        /// Called when new slot is occupied.
        /// </summary>
        /// <param name="current"></param>
        /// <param name="elementIndex"></param>
        /// <param name="id"></param>
        private void ElementChange(SlotController current, int elementIndex, int id)
        {
            // The slot's position in _slots gives the outer index into State.Slots, so current
            // must be one of _slots.
            int determinedIndex = _slots.FindIndex(x => x == current);
            _state.Slots[determinedIndex][elementIndex] = id;
            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// Called when element is clicked, but action should'nt be preformed if manager is busy.
        /// </summary>
        private void SelectElement(SlotElement selected)
        {
            // Each branch below releases this lock once, inside the completion callback of its
            // last animation, so the lock spans the whole animation.
            LockController.Instance.Lock(this);

            // On the first click, the element is remembered and its ID is published.
            if(_selected == null)
            {
                _selected = selected;
                _state.Selected = selected.ID;
                OnStateUpdate?.Invoke(_state);
                selected.Select(true, () => { LockController.Instance.UnLock(this); });
            }
            else 
            {
                // Clicking the picked element again cancels the pick.
                if(_selected == selected)
                {
                    _selected = null;
                    _state.Selected = -1;
                    OnStateUpdate?.Invoke(_state);
                    selected.Select(false, () => { LockController.Instance.UnLock(this); });
                }
                else
                {
                    // When a different element is clicked, it is highlighted first and then the
                    // two trade places.
                    selected.Select(true, () =>
                    {
                        // first is the slot holding the newly clicked element, and second is the
                        // slot holding the earlier pick.
                        var first = FindSlotControllerByElementID(selected.ID);
                        var second = FindSlotControllerByElementID(_selected.ID);
                        var firstParant = _selected.transform.parent;
                        var secondParant = selected.transform.parent;
                        _selected.transform.SetParent(_swapLayer);
                        selected.transform.SetParent(_swapLayer);
                        AudioSystem.Instance.PlayEffectSound(_swapSound);
                        // Both slots are told about the swap, but only the second call carries the
                        // callback that finishes the sequence.
                        first.SwapElement(_selected, selected);
                        second.SwapElement(selected, _selected, () => 
                        {
                            _selected.Select(false);
                            selected.Select(false, () => 
                            {
                                _selected.transform.SetParent(firstParant);
                                selected.transform.SetParent(secondParant);
                                first.ResetInputElements();
                                second.ResetInputElements();
                                LockController.Instance.UnLock(this); 
                                // _selected is cleared last, after the deselect animation, so the
                                // callbacks above still see it.
                                _selected = null;
                            });
                            // The win is checked once the swap animation ends, without waiting for
                            // the deselect animation.
                            if (CheckWin()) OnStageCompleted?.Invoke();
                        });
                    });
                }
            }
        }

        /// <summary>
        /// Returns controller, that contains passed element id.
        /// </summary>
        /// <param name="id">Element id to search in on controller.</param>
        /// <returns>Found controller, or null.</returns>
        private SlotController FindSlotControllerByElementID(int id)
        {
            for(int i = 0; i < _slots.Count; i++)
            {
                // Returns the first slot whose elements include one with this ID, or null when no
                // slot has it.
                if(_slots[i].Elements.Find(x => x.ContainedElement.ID == id) != null)
                {
                    return _slots[i];
                }
            }
            return null;
        }
    }
}
