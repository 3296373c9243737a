/*
 * Runs an aiming mini-game in which each slider drives one axis of an aim marker, and a click on
 * the shoot object checks whether the aim is within 10 units of the target on both axes.
 * BeginStage hooks each slider to SliderValueChange. That method sets the moved slider's axis,
 * recomputes the other axis from the mirror slider with a random wobble, moves the aim and stores
 * the slider value in the state. A hit runs the correct-shot steps and completes the stage, while
 * a miss runs the wrong-shot steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.MmgAccuracy
{
    public class MmgAccuracy : AMgStageController<MmgAccuracy.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;

        public override event Action OnStageFailed = () => { };

        [SerializeField] private GameObject _aim;
        [SerializeField] private GameObject _target;
        /// <summary>
        /// UpdateState reads one entry per slider from the state built from these, so this needs at
        /// least _sliders.Length values.
        /// </summary>
        [SerializeField] private int[] _sliderValues;
        [SerializeField] private Slider[] _sliders;
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private PointerEventsHandler _shootObj;
        [SerializeField] private List<ActionStep> _correctShotActionsSteps;
        [SerializeField] private List<ActionStep> _wrongShotActionsSteps;
        /// <summary>
        /// Each entry is a range with x as the minimum and y as the maximum: entry 0 bounds the
        /// aim's local y and entry 1 its local x. A value v maps to max - v * (max - min), so v = 0
        /// gives y 200 and x 350, and v = 1 gives 50 for both.
        /// </summary>
        [SerializeField] private Vector2[] _slidersMinMaxPositionRange =
        {
            new(50, 200),
            new(50, 350)
        };

        private const float _time = 0.5f;
        /// <summary>
        /// This is the last computed destination, and the hit test reads it instead of the
        /// transform, so a shot counts where the aim is heading even mid-tween.
        /// </summary>
        private Vector3 _aimPosition;

        public override void Init()
        {
            _shootObj.OnMouseClick += MakeShot;
        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State
            {
                Sliders = new float[_sliderValues.Length]
            };

            // The ints are widened into the state's own float array, so slider moves never write
            // back into _sliderValues.
            Array.Copy(_sliderValues, state.Sliders, _sliderValues.Length);

            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Each slider is restored without firing onValueChanged and then snapped without
            // wobble. Slider 0 sets y and keeps the current x, then slider 1 sets x and keeps the
            // y just placed, so the aim ends up matching both stored values.
            for (var i = 0; i < _sliders.Length; i++)
            {
                _sliders[i].SetValueWithoutNotify(_state.Sliders[i]);
                var slider = _sliders[i];
                SliderValueChange(slider, 0, null, false);
            }

            if (_state.IsCompleted)
            {
                Executor.Load(_correctShotActionsSteps);
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            // Each slider's partner is the one at the mirrored index, so with two sliders, moving
            // either one re-jitters the other's axis.
            for (var i = 0; i < _sliders.Length; i++)
            {
                var slider = _sliders[i];
                var slider2 = _sliders[_sliders.Length - 1 - i];
                slider.onValueChanged.AddListener(_ => { SliderValueChange(slider, _time, slider2); });
            }
        }

        public override void EndStage(Action onComplete)
        {
            base.EndStage(onComplete);
            foreach (var slider in _sliders)
            {
                // This also drops any listeners added to these sliders elsewhere.
                slider.onValueChanged.RemoveAllListeners();
            }
        }

        public override bool CheckWin()
        {
            return _state.IsCompleted;
        }

        private bool IsWinAimPosition()
        {
            var aimPosition = (Vector2)_aimPosition;
            var targetPosition = (Vector2)_target.transform.localPosition;

            // The comparisons are strict, so an offset of exactly 10 misses; a target at x 200
            // accepts aim x strictly between 190 and 210.
            return aimPosition.x < targetPosition.x + 10 &
                   aimPosition.x > targetPosition.x - 10 &
                   aimPosition.y < targetPosition.y + 10 &
                   aimPosition.y > targetPosition.y - 10;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _canvasGroup
                .DOFade(isVisible ? 1 : 0, _time)
                .OnComplete(() => { onComplete?.Invoke(); });
        }

        public override IEnumerator Skip(bool isChained)
        {
            // The coroutine yields one frame and returns without waiting for the tween or the
            // steps.
            LockController.Instance.Lock(this);
            _aim.transform
                .DOMove(_target.transform.position, _time)
                .OnComplete(() =>
                {
                    Executor.Execute(_correctShotActionsSteps, gameObject, () =>
                    {
                        _state.IsCompleted = true;

                        OnStateUpdate?.Invoke(_state);
                        OnStageCompleted?.Invoke();

                        LockController.Instance.UnLock(this);
                    });
                });

            yield return null;
        }

        private void SliderValueChange(Slider slider, float time, Slider slider2 = null, bool needAnim = true)
        {
            var sliderIndex = Array.IndexOf(_sliders, slider);

            var aimMinMaxPosition = _slidersMinMaxPositionRange[0];
            var targetMinMaxPosition = _slidersMinMaxPositionRange[1];

            switch (sliderIndex)
            {
                case 0:
                    _aimPosition.y = aimMinMaxPosition.y - slider.value * (aimMinMaxPosition.y - aimMinMaxPosition.x);

                    if (slider2 != null)
                    {
                        // Noise of up to 0.1 on the partner's value is up to 30 units on the
                        // default 300-unit x span, wider than the hit window. Because of that,
                        // moving one slider can push the other axis off target.
                        _aimPosition.x =
                            targetMinMaxPosition.y -
                            (slider2.value + UnityEngine.Random.Range(-0.1f, 0.1f)) *
                            (targetMinMaxPosition.y - targetMinMaxPosition.x);
                    }
                    else
                    {
                        // With no partner, as on the UpdateState path, the other axis keeps the
                        // aim's current local position.
                        _aimPosition.x = _aim.transform.localPosition.x;
                    }

                    break;

                case 1:
                    // For example, a value of 0.5 gives x = 350 - 0.5 * 300 = 200.
                    _aimPosition.x = targetMinMaxPosition.y - slider.value * (targetMinMaxPosition.y - targetMinMaxPosition.x);

                    if (slider2 != null)
                    {
                        _aimPosition.y =
                            aimMinMaxPosition.y -
                            (slider2.value + UnityEngine.Random.Range(-0.1f, 0.1f)) *
                            (aimMinMaxPosition.y - aimMinMaxPosition.x);
                    }
                    else
                    {
                        _aimPosition.y = _aim.transform.localPosition.y;
                    }

                    break;
            }

            if (needAnim)
            {
                _aim.transform.DOLocalMove(_aimPosition, time);
            }
            else
            {
                _aim.transform.localPosition = _aimPosition;
            }

            // Only the moved slider's value is stored, not the jittered axis, so a later
            // UpdateState rebuilds the aim without noise.
            _state.Sliders[sliderIndex] = slider.value;
            OnStateUpdate?.Invoke(_state);
        }

        private void MakeShot(PointerEventsHandler data)
        {
            LockController.Instance.Lock(this);

            if (IsWinAimPosition())
            {
                Executor.Execute(_correctShotActionsSteps, gameObject,
                    () =>
                    {
                        _state.IsCompleted = true;

                        OnStateUpdate?.Invoke(_state);
                        OnStageCompleted?.Invoke();

                        LockController.Instance.UnLock(this);
                    });
                return;
            }

            Executor.Execute(_wrongShotActionsSteps, gameObject,
                () =>
                {
                    LockController.Instance.UnLock(this);
                });
        }

        public class State : IMgStageState
        {
            public float[] Sliders;
            public bool IsCompleted;
        }
    }
}
