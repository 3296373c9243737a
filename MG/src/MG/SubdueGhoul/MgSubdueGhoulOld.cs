/*
 * Runs an older version of the wave puzzle with two integer counters, amplitude and frequency,
 * each stepped by a plus and a minus button. Counters are kept in steps and multiplied by
 * _amplitudeStep or _frequencyStep before reaching SinewaveLineOld, which adds its own offset. The
 * stage is won when both counters equal their target steps exactly. _isInteractable is set by
 * BeginStage, cleared by EndStage and the win animation, and gates all four buttons.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.SubdueGhoul
{
    public class MgSubdueGhoulOld : AMgStageController<MgSubdueGhoulOld.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Counts of steps, not wave units; a wave value is the count times its step size.
            /// </summary>
            public int Amplitude;
            public int Frequency;
        }

        [SerializeField] private PointerEventsHandler _addAmplitudeBtn;
        [SerializeField] private PointerEventsHandler _subAmplitudeBtn;
        [SerializeField] private SpriteRenderer _amplitudeClickAdd;
        [SerializeField] private PointerEventsHandler _addFrequencyBtn;
        [SerializeField] private PointerEventsHandler _subFrequencyBtn;
        [SerializeField] private SpriteRenderer _frequencyClickAdd;

        [SerializeField] private SinewaveLineOld _sineWaveRenderer;
        [SerializeField] private SinewaveLineOld _sineWaveTargetRenderer;

        /// <summary>
        /// Upper bound for both counters: valid counts run from 0 to _stepsCount - 1.
        /// </summary>
        [SerializeField, Space] private int _stepsCount;
        [SerializeField] private float _frequencyStep;
        [SerializeField] private float _amplitudeStep;

        [SerializeField] private int _defaultAmplitudeStep;
        [SerializeField] private int _defaultFrequencyStep;
        [SerializeField] private int _targetAmplitudeStep;
        [SerializeField] private int _targetFrequencyStep;

        private bool _isInteractable;

        private Sequence _amplitudeClickEffect;
        private Sequence _frequencyClickEffect;

        public override event System.Action<IMgStageState> OnStateUpdate;
        public override event System.Action OnStageCompleted;
        public override event System.Action OnStageFailed = () => { };

        public override void Init()
        {
            _addAmplitudeBtn.OnMouseClick += OnAddAmplitudeClick;
            _subAmplitudeBtn.OnMouseClick += OnSubAmplitudeClick;
            _addFrequencyBtn.OnMouseClick += OnAddFrequencyClick;
            _subFrequencyBtn.OnMouseClick += OnSubFrequencyClick;

            // The target line is set once here and tweens toward its values, since SetAmplitude
            // and SetFrequency animate by default.
            _sineWaveTargetRenderer.SetAmplitude(_targetAmplitudeStep * _amplitudeStep);
            _sineWaveTargetRenderer.SetFrequency(_targetFrequencyStep * _frequencyStep);
        }

        public override IMgStageState GetDefaultState()
        {
            return new State()
            {
                Amplitude = _defaultAmplitudeStep,
                Frequency = _defaultFrequencyStep
            };
        }

        public override void UpdateState(State state)
        {
            _state = state;

            _sineWaveRenderer.ResetColor();
            _sineWaveTargetRenderer.ResetColor();

            _sineWaveRenderer.SetAmplitude(_state.Amplitude * _amplitudeStep);
            _sineWaveRenderer.SetFrequency(_state.Frequency * _frequencyStep);

            // Passes no callback, so a state restored already solved fades the lines without
            // raising OnStageCompleted.
            if (CheckWin())
            {
                PlayWinAnimation(null);
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);

            // Set right after calling the base rather than in its callback, and left false when
            // the state is already solved.
            _isInteractable = !CheckWin();
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);

            _isInteractable = false;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.Amplitude == _targetAmplitudeStep &&
                   _state.Frequency == _targetFrequencyStep;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // A new State object replaces _state, so listeners get a different instance from the
            // one earlier updates sent.
            var newState = new State()
            {
                Amplitude = _targetAmplitudeStep,
                Frequency = _targetFrequencyStep
            };

            _state = newState;

            _sineWaveRenderer.SetAmplitude(_state.Amplitude * _amplitudeStep);
            _sineWaveRenderer.SetFrequency(_state.Frequency * _frequencyStep);

            OnStateUpdate?.Invoke(newState);

            // Waits out the 0.25 s amplitude and frequency tweens before the win fade.
            yield return new WaitForSeconds(.25f);

            if (CheckWin())
            {
                PlayWinAnimation(OnStageCompleted);
            }
        }

        private void OnAddAmplitudeClick(PointerEventsHandler handler)
        {
            if (_isInteractable == false)
            {
                return;
            }

            ChangeAmplitude(1);
        }

        private void OnSubAmplitudeClick(PointerEventsHandler handler)
        {
            if (_isInteractable == false)
            {
                return;
            }

            ChangeAmplitude(-1);
        }

        private void OnAddFrequencyClick(PointerEventsHandler handler)
        {
            if (_isInteractable == false)
            {
                return;
            }

            ChangeFrequency(1);
        }

        private void OnSubFrequencyClick(PointerEventsHandler handler)
        {
            if (_isInteractable == false)
            {
                return;
            }

            ChangeFrequency(-1);
        }

        private void ChangeAmplitude(int delta)
        {
            int result = _state.Amplitude + delta;

            // With _stepsCount 5, counts stay in 0..4: from 4, +1 gives 5 and is ignored; from 0,
            // -1 gives -1 and is ignored. A rejected step produces no click effect or event.
            if (result < 0 || result == _stepsCount)
            {
                return;
            }

            PlayClickEffect(ref _amplitudeClickEffect, _amplitudeClickAdd);

            _state.Amplitude = result;

            OnStateUpdate?.Invoke(_state);

            _sineWaveRenderer.SetAmplitude(_state.Amplitude * _amplitudeStep);

            // A click that reaches the targets ends the stage; PlayWinAnimation clears
            // _isInteractable so later clicks are ignored.
            if (CheckWin())
            {
                PlayWinAnimation(OnStageCompleted);
            }
        }

        /// <summary>
        /// Same rules as ChangeAmplitude, applied to the frequency counter and its own click
        /// effect.
        /// </summary>
        private void ChangeFrequency(int delta)
        {
            int result = _state.Frequency + delta;

            if (result < 0 || result == _stepsCount)
            {
                return;
            }

            PlayClickEffect(ref _frequencyClickEffect, _frequencyClickAdd);

            _state.Frequency = result;

            OnStateUpdate?.Invoke(_state);

            _sineWaveRenderer.SetFrequency(_state.Frequency * _frequencyStep);

            if (CheckWin())
            {
                PlayWinAnimation(OnStageCompleted);
            }
        }

        /// <summary>
        /// Taken by ref so the field keeps the new sequence. A running flash is killed first, so
        /// rapid clicks restart the 0.25 s fade in and 0.25 s fade out from the sprite's current
        /// alpha.
        /// </summary>
        private void PlayClickEffect(ref Sequence sequence, SpriteRenderer addEffect)
        {
            if (sequence != null && sequence.IsActive())
            {
                sequence.Kill();
            }

            sequence = DOTween.Sequence();

            sequence.Append(addEffect.DOFade(1, .25f));
            sequence.Append(addEffect.DOFade(0, .25f));
        }

        private void PlayWinAnimation(Action onComplete)
        {
            this._isInteractable = false;

            // onComplete runs when the player line's 0.5 s fade ends; the target line fades in
            // parallel.
            this._sineWaveRenderer.SetAlpha(0).OnComplete(() => onComplete?.Invoke());
            this._sineWaveTargetRenderer.SetAlpha(0);
        }
    }
}
