/*
 * Runs an aiming stage. Three sliders place an aim marker inside a background rectangle, and a
 * click on the background fires a shot at the current target, which is shifted sideways by random
 * wind. Each slider change recomputes and clamps the aim, then saves the slider values and aim
 * position into the shared State and raises OnStateUpdate. UpdateState swaps in a State, reloads
 * the sliders and aim, and rolls new wind for the current target group. A shot close enough to the
 * shifted target runs that group's end steps and advances CurrentTarget. CheckWin is true once
 * CurrentTarget equals the number of target groups.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mg_coindistribution.Scripts
{
    [Serializable]
    public class AimPosition
    {
        public float XPos { get; set; }
        public float YPos { get; set; }
    }
    
    [Serializable] 
    public class TargetGroup
    {
        public List<ActionStep> EndSteps;
        [SerializeField] private Transform Target;
        [SerializeField] private bool _isBeginClick;
        /// <summary>
        /// UpdateWindValue reads this value: -1 and 1 fix the wind side, and 0 flips the side on
        /// each roll.
        /// </summary>
        [SerializeField][Tooltip("0- changes every shot; 1-right; -1-left")] private int _windDirection;
        public Transform GetTarget => Target;
        public bool IsBeginClick => _isBeginClick;
        public int GetWindDirection => _windDirection;
    }

    [Serializable]
    public class WindAnimations
    {
        public List<ActionStep> RightWindAnimations;
        public List<ActionStep> LeftWindAnimations;
    }

    public class MgCoinDistributionStage : AMgStageController<MgCoinDistributionStage.State>
    {
        [SerializeField] private Slider[] _sliders;
        [SerializeField] private MgCoinDistributionAim _aim;
        [SerializeField] private TargetGroup[] _targetGroups;
        [SerializeField] private PointerEventsHandler _backInput;
        [SerializeField] private CanvasGroup _stageGroup;
        [SerializeField] private Image _windBarFill;
        [Range(0f, 1f)][SerializeField] private float _minWindValue;
        [Range(0f, 1f)][SerializeField] private float _maxWindValue;
        [SerializeField] private float _maxTargetOffset;
        [Tooltip("Wind value increase from [0] to [2]")]
        [SerializeField] private WindAnimations[] _windAnimations;

        private const float TWEEN_TIME = 0.5f;
        private float _windValue;
        /// <summary>
        /// Signed horizontal shift added to the target's x when a shot is judged. It is positive
        /// for wind direction -1 and negative for 1.
        /// </summary>
        private float _currentWindCoef;
        private RectTransform _back;
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            for (var i = 0; i < _sliders.Length; i++)
            {
                // A per-iteration copy, so each listener captures its own slider index rather than
                // the final loop value.
                var sliderIndex = i;
                _sliders[i].onValueChanged.AddListener((_) =>
                { 
                    OnSliderValueChanged(sliderIndex); 
                });
            }
            
            _backInput.OnMouseClick += CheckClick;
            _back = (RectTransform)_backInput.transform;
        }

        /// <summary>
        /// Zero slider values put the aim in the bottom-left corner, which matches
        /// OnSliderValueChanged when every sum is 0. The three stored values correspond to sliders
        /// 0 to 2.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            var state = new State();
            state.SlidersValue = new float[3];
            state.AimPosition = new AimPosition()
            {
                XPos = -(_back.rect.width - _aim.GetSize) / 2,
                YPos = -(_back.rect.height - _aim.GetSize) / 2,
            };
            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            _stageGroup.DOFade(isVisible ? 1 : 0, TWEEN_TIME).OnComplete(() =>
            {
                onComplete?.Invoke();
            });
        }

        public override bool CheckWin()
        {
            return _state.CurrentTarget == _targetGroups.Length;
        }

        /// <summary>
        /// Setting CurrentTarget to the group count makes CheckWin true without any shot being
        /// judged.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            _state.CurrentTarget = _targetGroups.Length;
            OnStateUpdate?.Invoke(_state);
            OnStageCompleted?.Invoke();
            
            yield return null;
        }

        #region Logic
        public class State: IMgStageState
        {
            public float[] SlidersValue { get; set; }
            public AimPosition AimPosition { get; set; }
            public int CurrentTarget { get; set; } = 0;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Setting a slider's value fires its onValueChanged, so loading also re-places the aim
            // and saves each slider that changes. Wind is rerolled after the aim is restored.
            LoadState();
            UpdateWindValue();
        }

        private void SaveState(int index)
        {
            _state.SlidersValue[index] = _sliders[index].value;
            _state.AimPosition.XPos = _aim.transform.position.x;
            _state.AimPosition.YPos = _aim.transform.position.y;
            OnStateUpdate?.Invoke(_state);
        }

        private void LoadState()
        {
            for (var i = 0; i < _sliders.Length; i++)
            {
                _sliders[i].value = _state.SlidersValue[i];
            }
            _aim.transform.position = new Vector2(_state.AimPosition.XPos, _state.AimPosition.YPos);
        }
        
        private void OnSliderValueChanged(int index)
        {
            // Slider 2 adds to both axes. Slider 0 pairs with it for y, and slider 1 pairs with it
            // for x.
            var summ = _sliders[index].value + _sliders[2].value;

            switch (index)
            {
                case 0:
                    // The position is the lower edge plus the sum times the free range. For a back
                    // height of 600 and an aim size of 100, the range is 500 and the edge is -250,
                    // so a sum of 0.5 gives y = 0.
                    _aim.transform.position = new Vector2(_aim.transform.position.x,
                        -(_back.rect.height - _aim.GetSize) / 2  + summ * (_back.rect.height - _aim.GetSize));
                    break;
                case 1:
                    _aim.transform.position = new Vector2(-(_back.rect.width - _aim.GetSize) / 2 + summ * (_back.rect.width - _aim.GetSize),
                        _aim.transform.position.y);
                    break;
                // Slider 2 recomputes both coordinates at once, using its own value plus slider 1
                // for x and plus slider 0 for y.
                case 2:
                    _aim.transform.position = 
                        new Vector2(-(_back.rect.width - _aim.GetSize) / 2 + (_sliders[index].value + _sliders[1].value) * (_back.rect.width - _aim.GetSize),
                    -(_back.rect.height - _aim.GetSize) / 2 + (_sliders[index].value + _sliders[0].value) * (_back.rect.height - _aim.GetSize));
                    break;
            }

            CheckBounds();
            SaveState(index);
        }

        private void CheckBounds()
        {
            // The sums can reach 2, so the aim is clamped to half the free range on each side, for
            // example ±250 in the 600/100 case.
            var xPos = Mathf.Clamp(_aim.transform.position.x, -(_back.rect.width - _aim.GetSize) / 2, (_back.rect.width - _aim.GetSize) / 2);
            var yPos = Mathf.Clamp(_aim.transform.position.y, -(_back.rect.height - _aim.GetSize) / 2, (_back.rect.height - _aim.GetSize) / 2);
            _aim.transform.position = new Vector3(xPos, yPos);
        }
        
        private void UpdateWindValue()
        {
            // A new strength in [min, max] is drawn each time, and it also sets the wind bar fill
            // amount.
            _windValue = UnityEngine.Random.Range(_minWindValue, _maxWindValue);
            var windDirection = _targetGroups[_state.CurrentTarget].GetWindDirection;
            var wind = _windBarFill.transform.eulerAngles.z;
            
            switch (windDirection)
            {
                case -1:
                    _windBarFill.transform.parent.eulerAngles = new Vector3(0, 0, 180);
                    // For example, a strength of 0.5 with _maxTargetOffset 100 shifts the target
                    // 50 units along positive x.
                    _currentWindCoef = _windValue * _maxTargetOffset;
                    break;
                case 0:
                    // Alternating wind reads the fill's current world rotation. If it is 180
                    // degrees, the wind flips to the 0-degree side with a negative shift;
                    // otherwise it goes to 180 degrees with a positive shift.
                    if (wind == 180)
                    {
                        _windBarFill.transform.parent.eulerAngles = new Vector3(0, 0, 0);
                        _currentWindCoef = -_windValue * _maxTargetOffset;
                    }
                    else
                    {
                        _windBarFill.transform.parent.eulerAngles = new Vector3(0, 0, 180);
                        _currentWindCoef = _windValue * _maxTargetOffset;
                    }
                    break;
                case 1:
                    _windBarFill.transform.parent.eulerAngles = new Vector3(0, 0, 0);
                    _currentWindCoef = -_windValue * _maxTargetOffset;
                    break;
            }

            _windBarFill.fillAmount = _windValue;

            SetWindAnimation(_windBarFill.transform.eulerAngles.z);
        }
        
        private void SetWindAnimation(float windDirection)
        {
            // Splits the wind range into one band per animation set. With min 0.2, max 0.8 and
            // three sets, each band is 0.2 wide, so a strength of 0.55 gives 1.75, which selects
            // index 1.
            var windLength = (_maxWindValue - _minWindValue) / _windAnimations.Length;
            var index = (int)((_windValue - _minWindValue) / windLength);
            // A strength equal to the maximum would give an index of 3 in that example, so it is
            // clamped to the last set.
            index = Math.Max(0, Math.Min(_windAnimations.Length - 1, index));
            var anim = _windAnimations[index];

            // A fill rotation of exactly 0 plays the right-wind steps, and any other rotation
            // plays the left-wind steps.
            Executor.Execute(windDirection == 0 ? anim.RightWindAnimations : anim.LeftWindAnimations, gameObject);
        }
        
        private void CheckClick(PointerEventsHandler handler)
        {
            // A begin-click group needs no aim. Any background click runs its end steps and
            // advances the target without completing the stage.
            if (_targetGroups[_state.CurrentTarget].IsBeginClick)
            {
                Executor.Execute(_targetGroups[_state.CurrentTarget].EndSteps, gameObject, () =>
                {
                    _state.CurrentTarget++;
                    OnStateUpdate?.Invoke(_state);
                });
            }
            else
            {
                var currentTarget = _targetGroups[_state.CurrentTarget].GetTarget;
                var currentTargetPos = new Vector2(currentTarget.position.x + _currentWindCoef, currentTarget.position.y);
                // Wind is rerolled after the target is shifted, so the shot is judged against the
                // wind just shown and the next shot gets new wind.
                UpdateWindValue();
                var distance = Vector2.Distance(currentTargetPos,_aim.transform.position);
                
                // The shot hits when the aim position lies within 50 units of the wind-shifted
                // target. A miss changes only the wind.
                if (distance < 50)
                {
                    Executor.Execute(_targetGroups[_state.CurrentTarget].EndSteps, gameObject, () =>
                    {
                        _state.CurrentTarget++;
                        OnStateUpdate?.Invoke(_state);
                        OnStageCompleted?.Invoke();
                    });
                }
            }
        }
        #endregion
    }
}
