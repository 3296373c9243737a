/*
 * Runs a puzzle where a gear selects one of several vertical sticks and arrow input slides that
 * stick up or down in fixed steps. The state keeps each stick's offset in steps, the selected
 * stick and a won flag. UpdateState rebuilds every position from it. MoveStick and MoveGear tween
 * first, then write the state, raise OnStateUpdate and release LockController. A win is judged
 * physically: every BoxCollider2D on the sticks must overlap one of the bar colliders. Init must
 * run first, since it records rest positions and collects those colliders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Penetration {
    public class MmgPenetrationStage : AMgStageController<MmgPenetrationStage.State> {
        private const float MOVE_DURATION = 0.4f;
        [SerializeField] private Transform[] _sticks;
        [SerializeField] private List<BoxCollider2D> _bars;
        [SerializeField] private Transform _gear;
        [SerializeField] private float _step;
        /// <summary>
        /// Winning offset for each stick, in steps, indexed like _sticks; Skip copies it into the
        /// state.
        /// </summary>
        [SerializeField] private int[] _stepsForEachStickWin;

        [SerializeField] private AudioClip _arrowUpAudio;
        [SerializeField] private AudioClip _arrowDownAudio;
        [SerializeField] private AudioClip _moveGearAudio;

        private int[] _defaultState;
        private Vector2[] defaultPositions;
        private List<BoxCollider2D> _stickHoles;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;

        public override void Init() {
            defaultPositions = new Vector2[_sticks.Length];
            for (int i = 0; i < _sticks.Length; i++) {
                defaultPositions[i] = _sticks[i].localPosition;
            }

            _stickHoles = new List<BoxCollider2D>();
            foreach (var stick in _sticks) {
                foreach (var hole in stick.GetComponents<BoxCollider2D>()) {
                    _stickHoles.Add(hole);
                }
            }

        }

        public override IMgStageState GetDefaultState() {
            // The returned state holds this same array instance, so later changes to
            // SticksPositions also show through _defaultState. All offsets start at zero.
            _defaultState = new int[_sticks.Length];
            return new State { SticksPositions = _defaultState, CurrentStick = 0, IsWon = false };
        }

        public override void UpdateState(State state) {
            _state = state;
            _gear.localPosition = new Vector2(_sticks[_state.CurrentStick].localPosition.x, _gear.localPosition.y);
            for (int i = 0; i < _sticks.Length; i++) {
                // Y is the rest height plus offset times step. With _step 0.5 and an offset of -2,
                // the stick sits 1 unit below rest.
                _sticks[i].localPosition = new Vector2(defaultPositions[i].x, defaultPositions[i].y + _step * _state.SticksPositions[i]);
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete) {
            if (!isVisible) {
                if (_state.CurrentStick != 0) {
                    // Turns the gear back 90 degrees and slides it to the first stick's x; when
                    // stick 0 is already selected the gear stays put.
                    _gear.DOLocalRotate(new Vector3(0, 0, _gear.eulerAngles.z - 90), MOVE_DURATION);
                    _gear.DOLocalMoveX(defaultPositions[0].x, MOVE_DURATION);
                }

                for (int i = 1; i < _sticks.Length; i++) {
                    _sticks[i].DOLocalMoveY(defaultPositions[i].y, MOVE_DURATION);
                }

                // All tweens share MOVE_DURATION, so completing on stick 0's tween waits for the
                // whole reset.
                _sticks[0].DOLocalMoveY(defaultPositions[0].y, MOVE_DURATION).OnComplete(() => { onComplete?.Invoke(); });

            } else onComplete?.Invoke();
        }

        public override bool CheckWin() {
            if (_state.IsWon)
                return true;

            foreach (var hole in _stickHoles) {
                List<Collider2D> collidersForALL_HOLE_contacts = new List<Collider2D>();
                hole.OverlapCollider(new ContactFilter2D().NoFilter(), collidersForALL_HOLE_contacts);
                // A hole touching no bar fails the check. With no holes at all the loop is skipped
                // and the stage counts as won.
                if (!collidersForALL_HOLE_contacts.Intersect(_bars).Any()) return false;
            }
            _state.IsWon = true;
            // Raised only on the first win, so the saved state records IsWon.
            OnStateUpdate?.Invoke(_state);
            return true;
        }

        public override event Action OnStageFailed = () => { };

        public override IEnumerator Skip(bool isChained) {
            for (int i = 0; i < _state.SticksPositions.Length; i++) {
                _state.SticksPositions[i] = _stepsForEachStickWin[i];
            }

            OnStateUpdate?.Invoke(_state);
            for (int i = 0; i < _sticks.Length; i++) {
                _sticks[i].DOLocalMoveY(defaultPositions[i].y + _step * _state.SticksPositions[i], MOVE_DURATION);
            }
            // Waits for the tweens so that CheckWin's overlap test sees the final positions.
            yield return new WaitForSeconds(MOVE_DURATION);
            if (CheckWin()) OnStageCompleted?.Invoke();
        }

        public void MoveStick(int direction) {
            LockController.Instance.Lock(this);
            // A direction of 1 plays the up clip; any other value plays the down clip.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(direction == 1 ? _arrowUpAudio : _arrowDownAudio, false);
            _sticks[_state.CurrentStick].DOLocalMoveY(_sticks[_state.CurrentStick].localPosition.y + _step * direction, MOVE_DURATION).OnComplete(() => {
                // The offset is stored only when the tween completes, so state and transform agree
                // once the lock is released.
                _state.SticksPositions[_state.CurrentStick] += direction;
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);

                if (CheckWin()) OnStageCompleted?.Invoke();
            });
        }

        public void MoveGear() {
            LockController.Instance.Lock(this);
            // With three sticks the selection runs 0, 1, 2 and then back to 0; it changes before
            // the tween starts.
            _state.CurrentStick = (_state.CurrentStick + 1 < _sticks.Length) ? _state.CurrentStick + 1 : 0;
            // Each forward step turns the gear +90 degrees, while the wrap back to stick 0 turns
            // it -90 instead.
            var angle = (_state.CurrentStick == 0) ? -90 : 90;

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_moveGearAudio, false);
            _gear.DOLocalRotate(new Vector3(0, 0, _gear.eulerAngles.z + angle), MOVE_DURATION);
            _gear.DOLocalMoveX(defaultPositions[_state.CurrentStick].x, MOVE_DURATION).OnComplete(() => {
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);
            });
        }

        public class State : IMgStageState {
            public int[] SticksPositions;
            public int CurrentStick;
            public bool IsWon;
        }
    }
}
