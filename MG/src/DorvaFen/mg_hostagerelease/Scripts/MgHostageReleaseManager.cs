/*
 * Counts passes toward a win at five. PiecePassed adds one for a correct result and removes one
 * otherwise, floored at zero. It then animates the pass indicator at 0.2 fill per point, plays a
 * sound and publishes the state. Reaching five sets GameWon and raises OnStageCompleted, and later
 * calls are ignored. Skip jumps straight to five, while UpdateState restores a saved count without
 * animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_hostagerelease.Scripts
{
    public class MgHostageReleaseManager : AMgStageController<MgHostageReleaseManager.State>
    {
        [SerializeField] private Image _passIndicator;

        [SerializeField] private AudioClip _goodSound;
        [SerializeField] private AudioClip _badSound;
        
        private const float TWEEN_TIME = 0.8f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// Once set to true, nothing in this class clears it again.
        /// </summary>
        public bool GameWon { get; private set; }

        public override void Init()
        {
        }

        public override IMgStageState GetDefaultState()
        {
            return new State();
        }

        public override void BeginStage(Action onComplete)
        {
            // A restored state may already hold five passes. GameWon is set before the stage
            // begins so that PiecePassed then changes nothing.
            if (CheckWin())
            {
                GameWon = true;
            }
            
            base.BeginStage(onComplete);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // When shown, the fill is reset to empty while the indicator fades in.
            _passIndicator.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() => { onComplete?.Invoke(); });
            if (isVisible)
            {
                _passIndicator.fillAmount = 0;
            }
        }

        public override bool CheckWin()
        {
            return _state.TotalPassed >= 5;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Five is the win threshold checked by CheckWin.
            _state.TotalPassed = 5;
            GameWon = true;
            OnStateUpdate?.Invoke(_state);

            _passIndicator.DOFillAmount(1, 1).OnComplete(() => { OnStageCompleted?.Invoke(); });

            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            // Each pass fills one fifth of the indicator, so 3 passes give 0.6.
            _passIndicator.fillAmount = _state.TotalPassed * 0.2f;
        }

        public void PiecePassed(bool correct)
        {
            if (GameWon)
            {
                return;
            }
            
            AudioClip currentSound = correct ? _goodSound : _badSound;
            int sign = correct ? 1 : -1;

            _state.TotalPassed += sign;
            // A wrong result at zero would give −1, and the floor keeps the count at 0.
            if (_state.TotalPassed < 0)
            {
                _state.TotalPassed = 0;
            }
            
            _passIndicator.DOFillAmount(_state.TotalPassed * 0.2f, TWEEN_TIME);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(currentSound);

            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                GameWon = true;
                OnStageCompleted?.Invoke();
            }
        }

        public class State : IMgStageState
        {
            public int TotalPassed { get; set; }
        }
    }
}
