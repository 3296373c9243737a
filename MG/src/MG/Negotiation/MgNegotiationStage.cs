/*
 * Runs a balance puzzle in which a row of buttons sits on a scrolling platform. Clicking a button
 * removes it and adds its Relations values to the levels of the matching scales, and
 * _scalesFillAmounts maps each level to a fill amount. Ordinary scales are clamped at
 * _maxScalesValue, while a scale in _overflowingScales may exceed it, which raises OnStageFailed
 * and plays the fail animation. The stage is won when no buttons remain. UpdateState rebuilds the
 * whole layout from the state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Negotiation
{
    public class MgNegotiationStage : AMgStageController<MgNegotiationStage.State>
    {
        [SerializeField] private Button[] _buttons;
        [SerializeField] private Image[] _scales;
        [SerializeField] private Transform _platform;
        [SerializeField] private PointerEventsHandler _leftArrow;
        [SerializeField] private PointerEventsHandler _rightArrow;
        /// <summary>
        /// Indexed by scale level. Levels of non-overflowing scales are clamped to _maxScalesValue
        /// before lookup.
        /// </summary>
        [SerializeField] private float[] _scalesFillAmounts;
        [SerializeField] private int[] _overflowingScales;
        [SerializeField] private int _maxScalesValue;
        [SerializeField] private float _distanceBetweenButtons;
        /// <summary>
        /// The right arrow stays active while PlatformState is below the remaining buttons minus
        /// this count. With 8 buttons left and 5 visible, the platform can scroll 3 steps.
        /// </summary>
        [SerializeField] private int _visibleButtons;
        [SerializeField] private float _animationDuration;
        [SerializeField] private GameObject _failSparcles;
        /// <summary>
        /// The starting level of each scale, copied into a fresh array so that play does not alter
        /// these serialized values.
        /// </summary>
        [SerializeField] private int[] _beginState;
        [SerializeField] CanvasGroup _canvasGroup;
        [SerializeField] private AudioClip _clickSound;
        [SerializeField] private AudioClip _clickArrowSound;

        private int _currentButtonsCount;
        private Vector3 _defaultPlatformPosition;

        public class State : IMgStageState
        {
            public int[] ScalesState;
            public bool[] ButtonsState;
            /// <summary>
            /// Scroll offset in button widths; each positive step moves the platform left by
            /// _distanceBetweenButtons.
            /// </summary>
            public int PlatformState;
        }

        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageFailed = delegate { };

        public override event Action OnStageCompleted;

        public override bool CheckWin()
        {
            // The count of buttons still shown. UpdateState recounts it from ButtonsState, and
            // each click decrements it.
            return _currentButtonsCount <= 0;
        }

        public override IMgStageState GetDefaultState()
        {
            State state = new State
            {
                ScalesState = new int[_beginState.Length],
                ButtonsState = new bool[_buttons.Length],
                PlatformState = 0,
            };
            Array.Copy(_beginState, state.ScalesState, _beginState.Length);
            for (int i = 0; i < _buttons.Length; i++)
                state.ButtonsState[i] = true;

            return state;
        }

        public override void Init()
        {
            for (int i = 0; i < _buttons.Length; i++)
            {
                // Copies the loop index so each handler keeps its own id instead of sharing the
                // loop variable.
                var buttonId = i;
                _buttons[i].Input.OnMouseClick += _ => OnButtonClick(buttonId);
            }

            _leftArrow.OnMouseClick += _ => OnArrowClick(-1);
            _rightArrow.OnMouseClick += _ => OnArrowClick(1);
            // The fail animation runs as a subscriber of OnStageFailed, alongside any outside
            // listeners.
            OnStageFailed += FailAnim;

            // Stored once as the scroll origin, and UpdateState offsets the platform from it in
            // world space.
            _defaultPlatformPosition = _platform.position;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            _canvasGroup.DOFade(
                isVisible ? 1 : 0,
                0.5f
            ).OnComplete(() => onComplete?.Invoke());
        }

        public override IEnumerator Skip(bool isChained)
        {
            foreach (var button in _buttons)
                button.Input.gameObject.GetComponent<Image>().raycastTarget = false;
            _currentButtonsCount = 0;
            OnStageCompleted?.Invoke();
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            _currentButtonsCount = _state.ButtonsState.Count(buttonState => buttonState);
            
            UpdateArrowsInput();
            
            // j counts only remaining buttons, so they are packed from _buttons[0]'s position one
            // _distanceBetweenButtons apart with no gaps. If buttons 0 and 2 remain, button 2 sits
            // one step from the start.
            int j = 0;
            for (int i = 0; i < _buttons.Length; i++)
            {
                var button = _buttons[i];
                var buttonEnableState = _state.ButtonsState[i];
                button.Input.gameObject.SetActive(buttonEnableState);
                if (buttonEnableState)
                {
                    button.Input.transform.position = _buttons[0].Input.transform.position +
                                                      new Vector3(_distanceBetweenButtons * j, 0f);

                    j++;
                }
            }

            _platform.position = _defaultPlatformPosition - new Vector3(_state.PlatformState * _distanceBetweenButtons, 0f);

            for (int i = 0; i < _scales.Length; i++)
                _scales[i].fillAmount = _scalesFillAmounts[_state.ScalesState[i]];
            
            OnStateUpdate?.Invoke(_state);
        }

        private void OnButtonClick(int buttonId)
        {
            if(_clickSound)
                AudioSystem.Instance.PlayEffectSound(_clickSound);
            // The lock holds until the fade, shift and fill tweens finish and the state has been
            // updated.
            LockController.Instance.Lock(this);
            var button = _buttons[buttonId];
            StartCoroutine(AnimScalesAndButtons(
                buttonId,
                () =>
                {
                    // The state changes only after the animation, so AnimScalesAndButtons reads
                    // the pre-click levels. For example, level 3 plus a relation of 2 with a max
                    // of 4 is clamped to 4 on an ordinary scale. On an overflowing scale it stays
                    // 5, and CheckFail becomes true.
                    _state.ButtonsState[buttonId] = false;
                    _currentButtonsCount--;
                    for (int i = 0; i < button.Relations.Length; i++)
                    {
                        _state.ScalesState[i] += button.Relations[i];
                        if (_state.ScalesState[i] > _maxScalesValue &&
                            !_overflowingScales.Contains(i))
                            _state.ScalesState[i] = _maxScalesValue;
                    }

                    UpdateArrowsInput();
                    LockController.Instance.UnLock(this);

                    // Fail is checked before win, so when the last button overflows a scale, both
                    // events fire.
                    if (CheckFail())
                        OnStageFailed?.Invoke();
                    
                    if (CheckWin())
                        OnStageCompleted?.Invoke();
                    
                    OnStateUpdate?.Invoke(_state);
                }
            ));
        }

        private IEnumerator AnimScalesAndButtons(int buttonId, Action onComplete)
        {
            var button = _buttons[buttonId];

            // After fading, the button is deactivated and its alpha is reset to 1, so it shows
            // fully if a later UpdateState reactivates it.
            button.Input.gameObject.GetComponent<CanvasGroup>().DOFade(0f, 0.1f).OnComplete(() =>
            {
                button.Input.gameObject.SetActive(false);
                button.Input.gameObject.GetComponent<CanvasGroup>().alpha = 1f;
            });

            // Remaining buttons to the right slide one slot left, which matches the packing
            // UpdateState produces.
            for (int i = buttonId + 1; i < _buttons.Length; i++)
            {
                if (_state.ButtonsState[i])
                {
                    _buttons[i].Input.transform.DOMoveX(
                        _buttons[i].Input.transform.position.x - _distanceBetweenButtons,
                        _animationDuration
                    );
                }
            }

            for (int i = 0; i < button.Relations.Length; i++)
            {
                // Targets past the max on overflowing scales are not animated because they have no
                // fill entry. The bar stays at its old fill until the fail shows. Other scales fill
                // to the max, matching the clamp applied to the state.
                if (_state.ScalesState[i] + button.Relations[i] <= _maxScalesValue || !_overflowingScales.Contains(i))
                    _scales[i].DOFillAmount(
                        _scalesFillAmounts[Math.Min(_state.ScalesState[i] + button.Relations[i], _maxScalesValue)],
                        _animationDuration
                    );
            }

            yield return new WaitForSeconds(_animationDuration);
            onComplete?.Invoke();
        }

        private void OnArrowClick(int direction)
        {
            if(_clickArrowSound)
                AudioSystem.Instance.PlayEffectSound(_clickArrowSound);
            LockController.Instance.Lock(this);
            // The platform moves against the direction, so the right arrow (+1) slides it left by
            // one button width.
            _platform.DOMoveX(
                _platform.position.x - _distanceBetweenButtons * direction,
                _animationDuration
            ).OnComplete(() =>
            {
                // PlatformState changes only after the tween, and the lock blocks input until
                // then.
                _state.PlatformState += direction;
                OnStateUpdate?.Invoke(_state);
                UpdateArrowsInput();
                LockController.Instance.UnLock(this);
            });
        }

        [Serializable]
        private class Button
        {
            public PointerEventsHandler Input;
            public int[] Relations;
        }

        private void UpdateArrowsInput()
        {
            // With 7 buttons left, 4 visible and an offset of 3, the right arrow turns off,
            // because 3 < 3 is false.
            _leftArrow.GetComponent<Image>().raycastTarget = _state.PlatformState > 0;
            _rightArrow.GetComponent<Image>().raycastTarget = _state.PlatformState < _currentButtonsCount - _visibleButtons;
        }
        
        private bool CheckFail()
        {
            // Only listed scales can fail, because OnButtonClick clamps every other scale at the
            // max.
            return _overflowingScales.Any(i => _state.ScalesState[i] > _maxScalesValue);
        }

        private void FailAnim()
        {
            LockController.Instance.Lock(this);
            _failSparcles.SetActive(true);
            var animator = _failSparcles.GetComponent<Animator>();
            // The length of the clip named fail, or 0 if there is none, sets how long the sparkles
            // show and input stays locked.
            var clip = animator.runtimeAnimatorController.animationClips.FirstOrDefault(c => c.name == "fail");
            var animationLength = clip != null ? clip.length : 0f;
            animator.Play("fail", 0, 0f);
            StartCoroutine(Animate(animationLength));
        }

        private IEnumerator Animate(float animationLength)
        {
            yield return new WaitForSeconds(animationLength);
            _failSparcles.SetActive(false);
            LockController.Instance.UnLock(this);
        }
    }
}
