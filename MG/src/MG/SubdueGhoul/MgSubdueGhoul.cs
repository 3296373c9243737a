/*
 * Runs a puzzle stage where the player adjusts several value controls until every value sits
 * within its tolerance of a target. Init hooks each control and draws the targets on one sine
 * line. Each change then flows through OnParameterChanged into _state.Parameters, out through
 * OnStateUpdate, and onto the player's sine line, whose indices match _parameters. A win disables
 * the controls, fades both lines and raises OnStageCompleted when the player line's fade ends.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.SubdueGhoul
{
    public class MgSubdueGhoul : AMgStageController<MgSubdueGhoul.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// One value per entry of _parameters, in the same order.
            /// </summary>
            public float[] Parameters;
        }

        [Serializable]
        public class ParameterData
        {
            public Vector2 MinMax;
            public float Target;
            public float Default;
            [Tooltip("Погрешность при сравнении значения с Target")]
            public float ValueErrorRange;
            public AValueControl Control;
        }

        [SerializeField] private ParameterData[] _parameters;
        [SerializeField] private SinewaveLine _sineWaveRenderer;
        [SerializeField] private SinewaveLine _sineWaveTargetRenderer;

        public override event System.Action<IMgStageState> OnStateUpdate;
        public override event System.Action OnStageCompleted;
        public override event System.Action OnStageFailed = () => { };

        public override void Init()
        {
            _sineWaveRenderer.Initialize();
            _sineWaveTargetRenderer.Initialize();

            for (int i = 0; i < _parameters.Length; i++)
            {
                var parameter = _parameters[i];
                parameter.Control.Initialize(parameter.MinMax.x, parameter.MinMax.y, parameter.Default);
                parameter.Control.OnValueChanged += OnParameterChanged;

                // Targets are set without a tween; SinewaveLine holds three parameters, so at most
                // three entries can be drawn.
                _sineWaveTargetRenderer.SetParameter(i, parameter.Target, false);
            }
        }

        private void OnParameterChanged(AValueControl control, float value)
        {
            // The control is looked up by reference, so each entry needs its own control; on
            // duplicates the first match is updated.
            int controlIndex = Array.FindIndex(_parameters, data => data.Control == control);

            _state.Parameters[controlIndex] = value;

            OnStateUpdate?.Invoke(_state);

            _sineWaveRenderer.SetParameter(controlIndex, value);

            if (CheckWin())
            {
                PlayWinAnimation();
            }
        }

        public override IMgStageState GetDefaultState()
        {
            // The default state uses ParameterData.Default, matching the values the controls
            // were initialised with.
            var parameters = new float[_parameters.Length];
            for (int i = 0; i < _parameters.Length; i++)
            {
                parameters[i] = _parameters[i].Default;
            }

            return new State()
            {
                Parameters = parameters
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Restores full alpha on both lines, since a win fades them to zero.
            _sineWaveRenderer.ResetColor();
            _sineWaveTargetRenderer.ResetColor();

            for (int i = 0; i < _state.Parameters.Length; i++)
            {
                float value = _state.Parameters[i];
                _parameters[i].Control.SetValue(value);
                _sineWaveRenderer.SetParameter(i, value);
            }
        }

        public override void BeginStage(Action onComplete)
        {
            // The win check waits for the base to finish; an already-solved state goes straight to
            // the win animation instead of enabling the controls.
            base.BeginStage(() =>
            {
                onComplete();

                if (CheckWin())
                {
                    PlayWinAnimation();
                }
                else
                {
                    SetInteractable(true);
                }
            });
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);

            SetInteractable(false);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            for (int i = 0; i < _state.Parameters.Length; i++)
            {
                ParameterData data = _parameters[i];
                float parameterValue = _state.Parameters[i];

                // Bounds are inclusive: with Target 0.5 and ValueErrorRange 0.1, values from 0.4
                // to 0.6 pass and 0.61 fails. An empty Parameters array counts as a win.
                if (data.Target - data.ValueErrorRange > parameterValue ||
                    data.Target + data.ValueErrorRange < parameterValue)
                {
                    return false;
                }
            }

            return true;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Only the state and the player line move to the targets here; the controls keep their
            // values.
            for (int i = 0; i < _parameters.Length; i++)
            {
                float targetValue = _parameters[i].Target;
                _state.Parameters[i] = targetValue;
                _sineWaveRenderer.SetParameter(i, targetValue);
            }

            OnStateUpdate?.Invoke(_state);

            // Matches the 0.25 s parameter tween so the line reaches the targets before fading.
            yield return new WaitForSeconds(.25f);

            if (CheckWin())
            {
                PlayWinAnimation();
            }
        }

        private void PlayWinAnimation()
        {
            SetInteractable(false);

            // Completion is tied to the player line's 0.5 s fade; the target line fades alongside
            // with no callback.
            this._sineWaveRenderer.SetAlpha(0).OnComplete(() => OnStageCompleted?.Invoke());
            this._sineWaveTargetRenderer.SetAlpha(0);
        }

        private void SetInteractable(bool isInteractable)
        {
            foreach (var parameter in _parameters)
            {
                parameter.Control.SetInteractable(isInteractable);
            }
        }
    }
}
