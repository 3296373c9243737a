/*
 * Implements a stage won by a single click. OnNoteClick or Skip sets IsWon, reports the state
 * through OnStateUpdate, then raises OnStageCompleted. The click completes at once, while Skip
 * waits _skipWaitTime seconds first. A reset has nothing to animate, so SetVisibleForReset calls
 * back immediately.
 */
using System;
using System.Collections;
using MG.Base;
using UnityEngine;

namespace MG.Holmesarchive
{
    public class MmgHolmesarchiveOptionalClickStage : AMgStageController<MmgHolmesarchiveOptionalClickStage.State>
    {
        [SerializeField] private float _skipWaitTime = 1f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {

        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                IsWon = false
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.IsWon;
        }

        /// <summary>
        /// The won state is reported before the wait. CheckWin then re-reads _state after
        /// _skipWaitTime (1 second by default), so completion follows whatever state is current at
        /// that moment.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.IsWon = true;
            OnStateUpdate?.Invoke(_state);
            yield return new WaitForSeconds(_skipWaitTime);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public void OnNoteClick()
        {
            _state.IsWon = true;
            OnStateUpdate?.Invoke(_state);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public class State : IMgStageState
        {
            public bool IsWon;
        }
    }
}
