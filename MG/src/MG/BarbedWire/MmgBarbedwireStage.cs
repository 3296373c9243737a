/*
 * Runs the barbed-wire puzzle, where wires must be cleared in list order. Each wire reports
 * through OnComplete; the stage records it in State.WireStates, publishes the state and makes the
 * next wire interactable. UpdateState rebuilds the wires from a saved state, and CheckWin succeeds
 * once every WireStates entry is true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.BarbedWire
{
    public class MmgBarbedwireStage : AMgStageController<MmgBarbedwireStage.State>
    {
        [SerializeField] internal List<MmgBarbedwireWire> Wires = new List<MmgBarbedwireWire>();
        [SerializeField] internal CanvasGroup canvasGroup;

        /// <summary>
        /// Index of the wire whose completion is accepted next; UpdateState sets it to the number
        /// of completed wires.
        /// </summary>
        private int _activeWireIndex;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;
        
        public override void Init()
        {
            foreach (MmgBarbedwireWire wire in Wires)
            {
                wire.Init();
                wire.OnComplete += OnWireComplete;
            }
        }

        /// <summary>
        /// Completions from any wire other than the active one are ignored, which enforces the
        /// order.
        /// </summary>
        private void OnWireComplete(MmgBarbedwireWire wire)
        {
            if (Wires.IndexOf(wire) != _activeWireIndex)
                return;
            _state.WireStates[_activeWireIndex] = true;
            OnStateUpdate?.Invoke(_state);
            _activeWireIndex++;
            if (_activeWireIndex < Wires.Count)
                Wires[_activeWireIndex].SetInteractable(true);
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }
        
        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                WireStates = new bool[Wires.Count]
            };
        }

        public override void BeginStage(Action onComplete)
        {
            canvasGroup.blocksRaycasts = true;
            canvasGroup.DOFade(1, 0.5f).OnComplete(() => base.BeginStage(onComplete));
        }
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            float newAlpha = isVisible ? 1 : 0;
            canvasGroup.DOFade(newAlpha, 0.5f)
                .OnComplete(() => onComplete?.Invoke());
        }
        /// <summary>
        /// Stops raycasts before the fade so the disappearing stage takes no clicks; base.EndStage
        /// runs after the fade.
        /// </summary>
        public override void EndStage(Action onComplete)
        {
            canvasGroup.blocksRaycasts = false;
            canvasGroup.DOFade(0, 1f).OnComplete(() => base.EndStage(onComplete));
        }

        /// <summary>
        /// With no wires the array is empty and All returns true.
        /// </summary>
        public override bool CheckWin()
        {
            return _state.WireStates.All(isCompleted => isCompleted);
        }

        /// <summary>
        /// Completes every wire directly, then waits 0.5 s, longer than a wire's 0.25 s fade,
        /// before publishing and re-applying the state.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < Wires.Count; i++)
            {
                Wires[i].SetWireCompleted();
                _state.WireStates[i] = true;
            }
            yield return new WaitForSeconds(0.5f);
            OnStateUpdate?.Invoke(_state);
            UpdateState(_state);
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        /// <summary>
        /// Completed wires are hidden and counted; an incomplete wire is reset and made
        /// interactable only when its index equals that count. For [true, true, false, false] the
        /// active index ends at 2, wire 2 accepts clicks and wire 3 does not.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            _activeWireIndex = 0;
            for (int i = 0; i < state.WireStates.Length; i++)
            {
                MmgBarbedwireWire wire = Wires[i];
                if (state.WireStates[i])
                {
                    wire.SetWireCompleted();
                    _activeWireIndex++;
                }
                else
                {
                    wire.Init();
                    wire.SetInteractable(_activeWireIndex == i);
                }
            }
        }

        public class State : IMgStageState
        {
            public bool[] WireStates;
        }
    }
}
