/*
 * Runs a one-choice question stage whose state holds the index of the picked answer button, or -1
 * while none is picked. Init wires each button and enables it only if the player's save holds its
 * key, graying its images otherwise. A click records the index, reports the state and runs that
 * button's action steps, then completes the stage, since any recorded pick counts as a win.
 * UpdateState replays a saved choice through Executor.Load, and Skip runs its own step list before
 * releasing the lock on the parent staged manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MG.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MG.Playersfinal
{
    public class MgPlayersfinalQuestionStage : AMgStageController<MgPlayersfinalQuestionStage.State>
    {
        /// <summary>
        /// Starts with an empty handler so raising it needs no null check.
        /// </summary>
        public override event Action OnStageFailed = () => { };

        [SerializeField]
        private List<AnswerButton> _buttons;
        [SerializeField]
        private List<ActionStep> _onSkip = new();
        [SerializeField]
        private List<ActionStep> _onReset;

        private MgStagedManager _mgStagedManager;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
        }

        public override bool CheckWin()
        {
            return _state.PlayersfinalQuestionState != -1;
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            return new State
            {
                PlayersfinalQuestionState = -1
            };
        }

        public override void Init()
        {
            foreach (var button in _buttons)
            {
                // Each foreach iteration gets its own button variable, so every listener passes
                // its own button.
                button.Button.onClick.AddListener(() => ButtonClick(button));
                var isButtonAvailable = SaverAdapter.CommonPlayerHasKey(button.CheckSaveKey);
                button.Button.interactable = isButtonAvailable;
                foreach (var image in button.ButtonImages)
                {
                    image.color = isButtonAvailable ? Color.white : Color.gray;
                }
            }
            // The search includes inactive objects; Skip needs this manager to release the lock.
            _mgStagedManager = GetComponentInParent<MgStagedManager>(true);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Hiding runs the reset steps on this object and hands onComplete to Executor as their
            // completion callback; showing completes at once.
            if (!isVisible)
            {
                Executor.Execute(_onReset, gameObject, onComplete);
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override IEnumerator Skip(bool isChained)
        {
            Executor.Execute(_onSkip, null, () => LockController.Instance.UnLock(_mgStagedManager));
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            if (_state.PlayersfinalQuestionState != -1)
            {
                Executor.Load(_buttons[_state.PlayersfinalQuestionState].OnClick);
            }
        }

        private void ButtonClick(AnswerButton button)
        {
            // IndexOf returns the first match, so a button listed twice always records its first
            // index.
            _state.PlayersfinalQuestionState = _buttons.IndexOf(button);
            OnStateUpdate?.Invoke(_state);
            Executor.Execute(button.OnClick, null, () =>
            {
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }

        public class State : IMgStageState
        {
            public int PlayersfinalQuestionState;
        }

        [Serializable]
        public class AnswerButton
        {
            public Button Button;
            public Image[] ButtonImages;
            public string CheckSaveKey;
            public List<ActionStep> OnClick;
        }
    }
}
