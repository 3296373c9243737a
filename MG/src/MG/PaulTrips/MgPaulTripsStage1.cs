/*
 * First stage of the trip puzzle. The player pans a map with four arrows and clicks dots; each
 * click adds a numbered address to the next note line and disables that dot. State holds one value
 * per dot, the dot indexes in click order, and the enabled flag of each arrow. UpdateState
 * rebuilds the whole view from State, while the click and arrow handlers change State, animate,
 * and then raise OnStateUpdate. The stage is won once no dot is OFF, and at that point the note
 * lines become clickable.
 */
using DG.Tweening;
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MG.PaulTrips
{
    public class MgPaulTripsStage1 : AMgStageController<MgPaulTripsStage1.State>
    {
        private const float TWEEN_DURATION = 0.3f;

        [SerializeField]
        private float _mapMoveSpeed = 1f;

        /// <summary>
        /// The map's starting local position; UpdateState offsets it according to the arrow flags.
        /// </summary>
        private Vector2 _defaultMapCoordinates;
        /// <summary>
        /// Keeps BeginStage from adding the dot handlers a second time.
        /// </summary>
        private bool _isSubscribedToClicks;

        [SerializeField]
        private Transform _map;
        [SerializeField]
        private MgPaulTripsDot[] _dots;
        /// <summary>
        /// Indexed by dot index. The note lines, by contrast, are filled in click order.
        /// </summary>
        [SerializeField]
        private string[] _addresses;
        /// <summary>
        /// UpdateState touches one note line per dot, so this array needs at least as many entries
        /// as _dots.
        /// </summary>
        [SerializeField]
        private MgPaulTripsNotetext[] _noteTexts;
        [SerializeField]
        [Tooltip("Distance for map to move on arrow click")]
        private float _mapXAxisMoveDelta;
        [Tooltip("Distance for map to move on arrow click")]
        [SerializeField]
        private float _mapYAxisMoveDelta;
        [SerializeField]
        private Button _leftArrow;
        [SerializeField]
        private Button _upArrow;
        [SerializeField]
        private Button _rightArrow;
        [SerializeField]
        private Button _downArrow;
        [Header("Sounds")]
        [SerializeField]
        private AudioClip _onArrowClickSound;
        [SerializeField]
        private AudioClip _onDotClickSound;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            _defaultMapCoordinates = _map.localPosition;
            for (int i = 0; i < _dots.Length; i++)
            {
                _dots[i].Init(i, TWEEN_DURATION);
            }
            for (int i = 0; i < _noteTexts.Length; i++)
            {
                _noteTexts[i].Init(i, TWEEN_DURATION);
            }
        }

        /// <summary>
        /// Buttons is ordered left, up, right, down. The map starts with only right and down
        /// enabled, so it can move one step along each axis.
        /// </summary>
        public override IMgStageState GetDefaultState() => new State()
        {
            Dots = new int[_dots.Length],
            Buttons = new bool[] { false, false, true, true },
            DotsClickedOrder = new List<int>(),
        };

        public override void UpdateState(State state)
        {
            _state = state;
            // An enabled left arrow means the map was moved right by one step; an enabled up arrow
            // means it was moved down. For example, flags {true, false, false, true} give (default
            // x - delta x, default y).
            _map.localPosition = new Vector2(_state.Buttons[0] ? _defaultMapCoordinates.x - _mapXAxisMoveDelta : _defaultMapCoordinates.x,
                _state.Buttons[1] ? _defaultMapCoordinates.y + _mapYAxisMoveDelta : _defaultMapCoordinates.y);
            UpdateButtonsState();
            for (int i = 0; i < _state.Dots.Length; i++)
            {
                // A dot value of 1 shows the dot disabled; any other value leaves it clickable.
                _dots[i].SetDotState(_state.Dots[i] == 1 ? false : true, false);
                if (i < _state.DotsClickedOrder.Count)
                {
                    var text = $"{i + 1}) {_addresses[_state.DotsClickedOrder[i]]}";
                    _noteTexts[i].SetText(text, true, false, false);
                }
                else
                {
                    _noteTexts[i].SetText("", false, false, false);
                }
                _noteTexts[i].StrikeText(false, false, false);
                _noteTexts[i].CircleText(false, false);
            }

            // When a finished state is restored, the notes become clickable, as they do at
            // EndStage.
            if (CheckWin())
            {
                SetTextInteractable();
            }
        }

        private void UpdateButtonsState()
        {
            _leftArrow.interactable = _state.Buttons[0];
            _upArrow.interactable = _state.Buttons[1];
            _rightArrow.interactable = _state.Buttons[2];
            _downArrow.interactable = _state.Buttons[3];
        }

        public override void BeginStage(Action onComplete)
        {
            if (!_isSubscribedToClicks)
            {
                foreach (var dot in _dots)
                {
                    dot.OnDotClick += OnDotClick;
                }
                _isSubscribedToClicks = true;
            }
            base.BeginStage(onComplete);
        }

        public override void EndStage(Action onComplete)
        {
            UnsubscribeFromClicks();
            SetTextInteractable();
            base.EndStage(onComplete);
        }

        private void SetTextInteractable()
        {
            for (int i = 0; i < _noteTexts.Length; i++)
            {
                _noteTexts[i].SetTextInteractable(true);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {

        }

        public override bool CheckWin()
        {
            // Won when no entry in Dots equals OFF; an empty Dots array also counts as won.
            return Array.IndexOf(_state.Dots, (int)StatesEnum.OFF) == -1;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Copies the dots before they are marked, so the second loop animates only the dots
            // that were OFF.
            int[] tempDots = _state.Dots.ToArray();
            int clickCounter = _state.DotsClickedOrder.Count;
            for (int i = 0; i < _state.Dots.Length; i++)
            {
                if (_state.Dots[i] == (int)StatesEnum.OFF)
                {
                    _state.Dots[i] = (int)StatesEnum.ON;
                    _state.DotsClickedOrder.Add(i);
                }
            }
            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < tempDots.Length; i++)
            {
                if (tempDots[i] == (int)StatesEnum.OFF)
                {
                    var text = $"{clickCounter + 1}) {_addresses[i]}";
                    _noteTexts[clickCounter].SetText(text, true, false, true);
                    _dots[i].SetDotState(false, true);
                    clickCounter++;
                }
            }
            // Waits one tween length so the fades finish before completion is reported.
            yield return new WaitForSeconds(TWEEN_DURATION);
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private void OnDotClick(int clickedDotIndex)
        {
            // State changes only after the dot's fade has finished, and the lock is released in
            // that same callback.
            LockController.Instance.Lock(this);
            AudioSystem.Instance.PlayEffectSound(_onDotClickSound);
            // The click count is also the index of the next empty note line.
            int clickCounter = _state.DotsClickedOrder.Count;
            var text = $"{clickCounter + 1}) {_addresses[clickedDotIndex]}";
            _noteTexts[clickCounter].SetText(text, true, false, true);
            _dots[clickedDotIndex].SetDotState(false, true, () =>
            {
                _state.Dots[clickedDotIndex] = (int)StatesEnum.ON;
                _state.DotsClickedOrder.Add(clickedDotIndex);
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            });
        }

        /// <summary>
        /// direction is compared with "LEFT", "RIGHT" and "UP", and any other string moves the map
        /// down. Each move enables the opposite arrow on that axis and disables the one pressed, so
        /// each axis has exactly two positions.
        /// </summary>
        public void OnArrowClick(string direction)
        {
            LockController.Instance.Lock(this);
            AudioSystem.Instance.PlayEffectSound(_onArrowClickSound);
            if (direction == "LEFT" || direction == "RIGHT")
            {
                float value;
                if (direction == "LEFT")
                {
                    // LEFT moves the map by +delta, undoing RIGHT and returning it to the default
                    // x.
                    value = _map.localPosition.x + _mapXAxisMoveDelta;
                    _state.Buttons[0] = false;
                    _state.Buttons[2] = true;
                }
                else
                {
                    value = _map.localPosition.x - _mapXAxisMoveDelta;
                    _state.Buttons[0] = true;
                    _state.Buttons[2] = false;
                }
                _map.DOLocalMoveX(value, _mapMoveSpeed).OnComplete(() =>
                {
                    OnMapMoveComplete();
                });
            }
            else
            {
                float value;
                if (direction == "UP")
                {
                    // UP moves the map by -delta, undoing DOWN and returning it to the default y.
                    value = _map.localPosition.y - _mapYAxisMoveDelta;
                    _state.Buttons[1] = false;
                    _state.Buttons[3] = true;
                }
                else
                {
                    value = _map.localPosition.y + _mapYAxisMoveDelta;
                    _state.Buttons[1] = true;
                    _state.Buttons[3] = false;
                }
                _map.DOLocalMoveY(value, _mapMoveSpeed).OnComplete(() =>
                {
                    OnMapMoveComplete();
                });
            }
            // The arrows are updated at once, so the pressed arrow is disabled during the tween,
            // while State is reported only when the move completes.
            UpdateButtonsState();
        }

        void OnMapMoveComplete()
        {
            OnStateUpdate?.Invoke(_state);
            LockController.Instance.UnLock(this);
        }

        private void OnDisable()
        {
            UnsubscribeFromClicks();
        }

        private void UnsubscribeFromClicks()
        {
            if (_isSubscribedToClicks)
            {
                foreach (var dot in _dots)
                {
                    dot.OnDotClick -= OnDotClick;
                }
                _isSubscribedToClicks = false;
            }
        }

        /// <summary>
        /// Dots holds one value per dot, DotsClickedOrder holds dot indexes in click order, and
        /// Buttons holds the left, up, right and down arrow flags.
        /// </summary>
        public class State : IMgStageState
        {
            public int[] Dots;
            public List<int> DotsClickedOrder;
            public bool[] Buttons;
        }

    }
}
