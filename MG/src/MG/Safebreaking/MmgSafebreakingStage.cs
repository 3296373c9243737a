/*
 * Moves a marker over a graph of dots. RotateDot turns it by quarter turns, and MoveDot sends it
 * to the neighbouring dot in the direction it faces. The state holds the dot index in _dots and a
 * direction index from 0 to 3, which also sets the marker's z rotation in 90-degree steps. Each
 * action holds LockController's lock through its tween and raises OnStateUpdate when the tween
 * ends. The stage is won when the marker reaches _winDotIndex, whatever its direction. An optional
 * draggable stethoscope is initialized with the stage and disabled at its end.
 */
using DG.Tweening;
using System;
using System.Collections;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Safebreaking {
    public class MmgSafebreakingStage : AMgStageController<MmgSafebreakingStage.State> {
        private const float TWEEN_DURATION = .5f;
        private const float ANGLE_STEP = 90f;
        /// <summary>
        /// Highest direction index: indices 0 to 3 give four facings.
        /// </summary>
        private const int MAX_SIDE_INDEX = 3;

        [SerializeField] private MmgSafebreakingDragObjectController _stethoscope;

        [SerializeField] private Transform _movingObj;
        [SerializeField] private MmgSafebreakingDot[] _dots;
        [SerializeField] private int _startDotIndex;
        [SerializeField] private Direction _startArrowDirection;
        [SerializeField] private int _winDotIndex;
        [SerializeField] private Direction _winArrowDirection;
        [SerializeField] private Button[] _buttons;


        [Header("Sounds")]
        [SerializeField] private AudioClip _rotateDotAudio;
        [SerializeField] private AudioClip _moveDotAudio;

        private Image _movingObjImage;
        private SpriteRenderer _movingObjSpriteRenderer;
        private Direction _currentDirection;
        private MmgSafebreakingDot _currentDot;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override void Init() {
            _movingObjImage = _movingObj.GetComponent<Image>();
            _movingObjSpriteRenderer = _movingObj.GetComponent<SpriteRenderer>();
            if (_stethoscope != null) _stethoscope.Init();
        }

        public override IMgStageState GetDefaultState() {
            return new State { ObjPositionIndex = _startDotIndex, ObjDirection = (int)_startArrowDirection };
        }

        public override void UpdateState(State state) {
            _state = state;
            // Checked first so the buttons are disabled when a restored state is already won.
            var isWin = CheckWin();
            _currentDirection = (Direction)_state.ObjDirection;
            _currentDot = _dots[_state.ObjPositionIndex];
            _movingObj.localPosition = _currentDot.transform.localPosition;
            // The rotation is rebuilt from the index, so direction 3 gives 270 degrees.
            _movingObj.localEulerAngles = new Vector3(0, 0, _state.ObjDirection * ANGLE_STEP);
            SetButtonsInput(!isWin);
        }

        private void SetButtonsInput(bool newValue) {
            for (int i = 0; i < _buttons.Length; i++)
                _buttons[i].interactable = newValue;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete) {
            // Hiding fades alpha to 0 and showing fades it to 1. The Image is used if present,
            // otherwise the SpriteRenderer.
            float endValue = !isVisible ? .0f : 1f;
            if (_movingObjImage != null) {
                _movingObjImage.DOFade(endValue, TWEEN_DURATION).OnComplete(() => {
                    onComplete?.Invoke();
                });
            } else if (_movingObjSpriteRenderer != null) {
                _movingObjSpriteRenderer.DOFade(endValue, TWEEN_DURATION).OnComplete(() => {
                    onComplete?.Invoke();
                });
            }
        }

        public override void EndStage(Action onComplete) {
            SetButtonsInput(false);
            if (_stethoscope != null) {
                _stethoscope.SetDisabled();
                // Stops any drag before hiding the stethoscope so its drag side effects are
                // undone.
                _stethoscope.gameObject.SetActive(false);
            }
            base.EndStage(onComplete);
        }

        public override bool CheckWin() {
            return _state.ObjPositionIndex == _winDotIndex;
        }

        public override event Action OnStageFailed = () => { };

        public override IEnumerator Skip(bool isChained) {
            _state.ObjPositionIndex = _winDotIndex;
            _state.ObjDirection = (int)_winArrowDirection;
            OnStateUpdate?.Invoke(_state);

            // Fades out, snaps the marker to the winning dot and facing while hidden, fades back
            // in, then completes. No callback is passed, so the waits match the fade length
            // instead.
            SetVisibleForReset(false, null);
            yield return new WaitForSeconds(TWEEN_DURATION);

            UpdateState(_state);
            SetVisibleForReset(true, null);

            yield return new WaitForSeconds(TWEEN_DURATION);
            if (CheckWin())
                OnStageCompleted?.Invoke();
        }

        public void RotateDot(int direction) {
            LockController.Instance.Lock(this);
            _state.ObjDirection += direction;
            // Wraps around: 0 turned by -1 becomes 3, and 3 turned by +1 becomes 0.
            if (_state.ObjDirection < 0) {
                _state.ObjDirection = MAX_SIDE_INDEX;
            } else if (_state.ObjDirection > MAX_SIDE_INDEX) {
                _state.ObjDirection = 0;
            }
            // The cached direction changes at once, while listeners hear of it only when the tween
            // ends.
            _currentDirection = (Direction)_state.ObjDirection;

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_rotateDotAudio, false);
            _movingObj.DOLocalRotate(new Vector3(0, 0, ANGLE_STEP * _state.ObjDirection), TWEEN_DURATION).OnComplete(() => {
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public void MoveDot() {
            LockController.Instance.Lock(this);
            var newDot = _currentDot.CanBeMovedToDirection(_currentDirection);
            // With no neighbour in that direction, the lock is released at once and nothing moves
            // or is reported.
            if (newDot != null && newDot != default(MmgSafebreakingDot)) {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveDotAudio, false);
                _movingObj.DOLocalMove(newDot.transform.localPosition, TWEEN_DURATION).OnComplete(() => {
                    _currentDot = newDot;
                    // Every neighbour must also be listed in _dots, otherwise the stored index is
                    // -1.
                    _state.ObjPositionIndex = Array.IndexOf(_dots, _currentDot);
                    OnStateUpdate?.Invoke(_state);
                    LockController.Instance.UnLock(this);
                    if (CheckWin()) OnStageCompleted?.Invoke();
                });
            } else {
                LockController.Instance.UnLock(this);
            }
        }

        public class State : IMgStageState {
            public int ObjPositionIndex;
            public int ObjDirection;
        }
    }
}
