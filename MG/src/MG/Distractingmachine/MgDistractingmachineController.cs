/*
 * Runs a puzzle in which elements sit in slots and the player swaps them two at a time so that
 * conductors link the start conductor to every other target. The state is an int array, MapState,
 * where index i holds the value of the element in slot i. Init numbers the elements by their
 * starting slot, so the default state is 0,1,2 and so on. Clicking two different slots animates a
 * swap, updates MapState and raises OnStateUpdate, while UpdateState rebuilds the layout from a
 * saved array. Pressing the button traces connections outward from the start conductor, and the
 * stage is won only when every other target is connected.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Distractingmachine
{
    public class MgDistractingmachineController : AMgStageController<MgDistractingmachineController.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        [SerializeField] private List<TargetController> _otherConductors = new List<TargetController>();
        [SerializeField] private List<SlotController> _slots = new List<SlotController>();
        [SerializeField] private TargetController _startConductor;
        [SerializeField] private Transform _swapLayer;
        private CanvasGroup _cGroup;
        /// <summary>
        /// The first slot clicked, or null. It is assigned only after that slot's highlight fade
        /// completes.
        /// </summary>
        private SlotController _selectedSlot;

        public override void Init()
        {
            _cGroup = GetComponent<CanvasGroup>();
            for (int i = 0; i < _slots.Count; i++)
            {
                // Each element's value is its starting slot index. GetDefaultState and UpdateState
                // rely on this numbering, so Init must run first.
                _slots[i].CurrentElement.ElementValue = i;
            }

            _startConductor.Init();
            foreach (var mother in _otherConductors)
            {
                mother.Init();
            }

            foreach (var slot in _slots)
            {
                slot.Init();
                // These subscriptions are removed in Win, so slots stop reacting after the stage
                // is completed.
                slot.OnClick += Select;
            }
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State()
            {
                MapState = new int[_slots.Count]
            };

            for (int i = 0; i < _slots.Count; i++)
            {
                state.MapState[i] = i;
            }

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _cGroup.DOFade(isVisible ? 1 : 0, 0.3f).OnComplete(() => { onComplete?.Invoke(); });
        }

        public override bool CheckWin()
        {
            foreach (var otherConductor in _otherConductors)
            {
                if (!otherConductor.IsConnected)
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Waits one frame, then marks every target connected and completes the stage once the
            // start conductor's animation finishes.
            yield return null;
            foreach (var otherConductor in _otherConductors)
            {
                otherConductor.IsConnected = true;
                otherConductor.ShowStatus(true);
            }

            _startConductor.IsConnected = true;
            _startConductor.ShowStatus(true, () =>
            {
                if (CheckWin())
                {
                    Win();
                }
            });
        }

        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _slots.Count; i++)
            {
                // One pass is enough because each step fixes slot i, and values are distinct, so
                // the wanted value is always found at a later index. Example: slots [0,1,2] with
                // state [2,0,1]. At i=0, value 2 is at index 2 and the swap gives [2,1,0]. At i=1,
                // value 0 is at index 2 and the swap gives [2,0,1]. At i=2 the slot already
                // matches.
                if (_slots[i].CurrentElement.ElementValue != _state.MapState[i])
                {
                    var to = _slots.FindIndex(x => x.CurrentElement.ElementValue == _state.MapState[i]);
                    FastSwap(_slots[i], _slots[to]);
                }
            }

            if (CheckWin())
            {
                Win();
            }
        }

        public void OnButtonPressed()
        {
            // The lock is held through the whole trace-and-animate sequence and released only in
            // the completion callbacks.
            LockController.Instance.Lock(this);
            var currentLine = new List<ConductorBehaviour>();
            _startConductor.IsConnected = true;
            currentLine.AddRange(CheckDublicates(currentLine, _startConductor.CheckIntersection()));
            // The loop reads Count on each iteration, so conductors appended during the loop are
            // visited too. Connections spread outward from the start conductor, one layer at a
            // time.
            for (int i = 0; i < currentLine.Count; i++)
            {
                currentLine[i].IsConnected = true;
                currentLine.AddRange(CheckDublicates(currentLine, currentLine[i].CheckIntersection()));
            }

            foreach (var otherConductor in _otherConductors)
            {
                otherConductor.ShowStatus(true);
            }

            // Once the start conductor's animation ends, a non-winning attempt fades every
            // conductor back out and clears IsConnected, so the next press traces from scratch.
            _startConductor.ShowStatus(true, () =>
            {
                if (CheckWin())
                {
                    LockController.Instance.UnLock(this);
                    Win();
                    return;
                }

                foreach (var otherConductor in _otherConductors)
                {
                    otherConductor.ShowStatus(false);
                    otherConductor.IsConnected = false;
                }

                _startConductor.ShowStatus(false, () => { LockController.Instance.UnLock(this); });
                _startConductor.IsConnected = false;
            });
        }

        /// <summary>
        /// Keeps the colliders that have a ConductorBehaviour and do not belong to any conductor
        /// already in the list. This stops the trace from revisiting conductors.
        /// </summary>
        private List<ConductorBehaviour> CheckDublicates(List<ConductorBehaviour> list, List<Collider2D> range)
        {
            var found = new List<ConductorBehaviour>();
            foreach (var collider in range)
            {
                if (list.Find(x => x.Colliders.Contains(collider)) == null &&
                    collider.TryGetComponent<ConductorBehaviour>(out var conductorBehaviour))
                {
                    found.Add(conductorBehaviour);
                }
            }

            return found;
        }

        private void Win()
        {
            foreach (var slot in _slots)
            {
                slot.OnClick -= Select;
                // Turns off raycast hits on every slot so no further swaps can start.
                slot.SetActive(false);
            }

            OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Handles three cases. With no selection, the clicked slot is highlighted and becomes
        /// selected. A second click on the same slot clears it. A click on a different slot
        /// highlights it briefly, removes both highlights and then swaps.
        /// </summary>
        private void Select(SlotController currentSlot)
        {
            if (_selectedSlot == null)
            {
                currentSlot.SetAdd(true, () => { _selectedSlot = currentSlot; });
                return;
            }

            if (_selectedSlot == currentSlot)
            {
                _selectedSlot.SetAdd(false, () => { _selectedSlot = null; });
                return;
            }

            LockController.Instance.Lock(this);
            currentSlot.SetAdd(true, () =>
            {
                currentSlot.SetAdd(false);
                _selectedSlot.SetAdd(false, () => { Swap(currentSlot); });
            });
        }

        private void Swap(SlotController currentSlot)
        {
            // Both elements are moved under the swap layer first. Because SetParent keeps world
            // positions, their local positions are then in the same space and can be used as each
            // other's move targets.
            currentSlot.CurrentElement.transform.SetParent(_swapLayer);
            _selectedSlot.CurrentElement.transform.SetParent(_swapLayer);
            currentSlot.CurrentElement.transform.DOLocalMove(_selectedSlot.CurrentElement.transform.localPosition, 0.3f);
            _selectedSlot.CurrentElement.transform.DOLocalMove(currentSlot.CurrentElement.transform.localPosition, 0.3f)
                .OnComplete(() =>
                {
                    var current = currentSlot.CurrentElement;
                    var currentIndex = _slots.FindIndex(x => x == currentSlot);
                    var selectedIndex = _slots.FindIndex(x => x == _selectedSlot);
                    // Exchanges the two MapState entries. For example, selecting slot 0 with value
                    // 3 and then slot 2 with value 5 leaves MapState[0]=5 and MapState[2]=3.
                    ref var currentState = ref _state.MapState[currentIndex];
                    ref var selectedState = ref _state.MapState[selectedIndex];
                    var a = _state.MapState[selectedIndex];
                    var b = _state.MapState[currentIndex];
                    currentState = a;
                    selectedState = b;

                    currentSlot.CurrentElement = _selectedSlot.CurrentElement;
                    currentSlot.CurrentElement.transform.SetParent(currentSlot.transform);

                    _selectedSlot.CurrentElement = current;
                    _selectedSlot.CurrentElement.transform.SetParent(_selectedSlot.transform);

                    // Raises the new state, unlocks and clears the selection only after the move
                    // animation ends.
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                    _selectedSlot = null;
                });
        }

        /// <summary>
        /// Swaps two elements without animation. Local positions are exchanged first, and
        /// reparenting with worldPositionStays false keeps those local values under the new slot.
        /// </summary>
        private void FastSwap(SlotController first, SlotController second)
        {
            var a = first.CurrentElement.transform;
            var b = second.CurrentElement.transform;
            (a.localPosition, b.localPosition) = (b.localPosition, a.localPosition);
            (first.CurrentElement, second.CurrentElement) = (second.CurrentElement, first.CurrentElement);
            first.CurrentElement.transform.SetParent(first.transform, false);
            second.CurrentElement.transform.SetParent(second.transform, false);
        }

        public class State : IMgStageState
        {
            public int[] MapState;
        }
    }
}
