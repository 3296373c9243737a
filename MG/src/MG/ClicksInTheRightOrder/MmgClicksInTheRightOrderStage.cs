/*
 * Runs a stage where objects must be clicked in a configured order. The state holds only the count
 * of correct clicks made. A click on the expected object runs that entry's action steps and then
 * increments and publishes the counter; any other click fails the stage. On restore, UpdateState
 * loads the steps of all completed clicks into the executor and disables clicks once the stage is
 * won. Hiding for reset plays the wrong-click entry that matches the current counter.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MG.ClicksInTheRightOrder
{
    public class MmgClicksInTheRightOrderStage : AMgStageController<MmgClicksInTheRightOrderStage.State>
    {
        public class State : IMgStageState
        {
            public int ClicksCounter;
        }

        [System.Serializable]
        public class CorrectClick
        {
            public MmgClicksInTheRightOrderObject ObjToClick;
            public List<ActionStep> ActionSteps;
        }

        [System.Serializable]
        public class WrongClick
        {
            public List<ActionStep> ActionSteps;
        }

        /// <summary>
        /// _wrongClicks is indexed by ClicksCounter in SetVisibleForReset, so it needs an entry for
        /// each counter value at which a wrong click can happen.
        /// </summary>
        [SerializeField] private CorrectClick[] _clicksInTheRightOrder;
        [SerializeField] private WrongClick[] _wrongClicks;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            foreach (var click in _clicksInTheRightOrder)
            {
                click.ObjToClick.Init(this);
            }
        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                ClicksCounter = 0
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Clicks are disabled once the counter reaches the number of correct clicks, so a
            // restored finished stage does not accept clicks.
            SetRaycast(!CheckWin());

            var steps = new List<ActionStep>();

            // Completed clicks' steps are gathered in order and passed to Executor.Load. For
            // example, with ClicksCounter at 2, the steps of entries 0 and 1 are loaded.
            for (int i = 0; i < _state.ClicksCounter; i++)
            {
                steps.AddRange(_clicksInTheRightOrder[i].ActionSteps);
            }

            Executor.Load(steps);
        }

        private void SetRaycast(bool newValue)
        {
            foreach (var click in _clicksInTheRightOrder)
            {
                click.ObjToClick.SetRaycast(newValue);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            // Becoming visible completes at once. Hiding first plays the wrong-click steps for the
            // current counter and calls onComplete when they finish.
            if (isVisible)
            {
                onComplete?.Invoke();
                return;
            }

            Executor.Execute(_wrongClicks[_state.ClicksCounter].ActionSteps, onComplete: () =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return (_state.ClicksCounter == _clicksInTheRightOrder.Length);
        }

        public override IEnumerator Skip(bool isChained)
        {
            var last = _state.ClicksCounter;

            _state.ClicksCounter = _clicksInTheRightOrder.Length;
            OnStateUpdate?.Invoke(_state);

            var steps = new List<ActionStep>();

            // Only the steps of clicks not yet made are executed. For example, with 1 of 3 clicks
            // done, entries 1 and 2 run.
            for (int i = last; i < _clicksInTheRightOrder.Length; i++)
            {
                steps.AddRange(_clicksInTheRightOrder[i].ActionSteps);
            }

            bool isExecutionComplete = false;

            Executor.Execute(steps, onComplete: () =>
            {
                isExecutionComplete = true;
            });

            // Waits until the executor reports completion before checking for the win.
            yield return new WaitWhile(() => isExecutionComplete == false);

            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }

        public void OnObjectClick(MmgClicksInTheRightOrderObject clickedObject)
        {
            // The counter doubles as the index of the next expected click.
            if (_clicksInTheRightOrder[_state.ClicksCounter].ObjToClick == clickedObject)
            {
                Executor.Execute(_clicksInTheRightOrder[_state.ClicksCounter].ActionSteps, onComplete: AfterCorrectClick);
            }
            else
            {
                OnStageFailed?.Invoke();
                return;
            }
        }

        private void AfterCorrectClick()
        {
            // The counter advances only after the step's actions have finished executing.
            _state.ClicksCounter++;
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                SetRaycast(false);
                OnStageCompleted?.Invoke();
            }
        }
    }
}
