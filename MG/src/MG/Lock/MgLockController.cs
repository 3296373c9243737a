/*
 * Runs a timed lock-picking stage. A pin follows the pointer, and a follower reports whether it
 * sits inside the trigger that is currently active. Clicking the pin while inside that trigger
 * raises Unlocked by one, and reaching the trigger count wins the stage. Only the trigger at index
 * Unlocked is enabled at any time. A timer coroutine lowers Unlocked by one every _time seconds,
 * and each Increment restarts that countdown; a save coroutine pushes the follower's position
 * through OnStateUpdate every five seconds. Init wires the follower and pin events and starts both
 * coroutines, so it has to run before play.
 */
using System;
using System.Collections;
using MG.Base;
using UnityEngine;
using System.Collections.Generic;

namespace MG.Lock
{
    public class MgLockController : AMgStageController<MgLockController.State>
    {
        public class State : IMgStageState
        {
            /// <summary>
            /// Mirrors the follower's last trigger report; a click only counts while it is true.
            /// </summary>
            public bool InTrigger;
            /// <summary>
            /// Number of triggers cleared so far, which is also the index of the one trigger that
            /// should be active.
            /// </summary>
            public int Unlocked;
            /// <summary>
            /// Saved follower position, restored by UpdateState; z is taken from the scene instead.
            /// </summary>
            public float X;
            public float Y;
        }
        public override event Action<IMgStageState> OnStateUpdate;

        public override event Action OnStageCompleted;
        /// <summary>
        /// Starts as an empty delegate, so it can be invoked without a null check.
        /// </summary>
        public override event Action OnStageFailed = () => { };

        [SerializeField]
        private List<GameObject> _triggers = new List<GameObject>();
        [SerializeField]
        private PinController _pin;
        [SerializeField]
        private PinFollower _follower;
        [SerializeField]
        private float _time;

        private CanvasGroup _cGroup;
        private Coroutine _saveRoutine;
        private Coroutine _timerRoutine;
        private Animator _animator;

        public override void Init()
        {
            _cGroup = GetComponent<CanvasGroup>();
            _animator = GetComponent<Animator>();
            
            _follower.IsOnTriggerChange += TriggerHandler;
            _follower.Init();
            _follower.Active(true);

            _pin.OnClick += OnClickHandler;
            _pin.Init();

            // StopGame and Increment use these handles to stop the coroutines.
            _saveRoutine = StartCoroutine(SaveRoutine());
            _timerRoutine = StartCoroutine(TimerRoutine());
        }

        public override IMgStageState GetDefaultState()
        {
            // Fresh state with nothing unlocked and the follower at its start position, e.g.
            // StartPosition (3, -1) gives X = 3 and Y = -1.
            return new State()
            {
                InTrigger = false,
                Unlocked = 0,
                X = _follower.StartPosition.x,
                Y = _follower.StartPosition.y,
            };
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            // Nothing is hidden or shown; the reset handshake completes at once.
            if (onComplete != null)
                onComplete();
        }

        public override bool CheckWin()
        {
            // Won once Unlocked reaches the trigger count, e.g. 3 of 3 triggers cleared.
            return _state.Unlocked >= _triggers.Count;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Jumps straight to the full count, so with three triggers the clip played is
            // "increment_3".
            _state.Unlocked = _triggers.Count;
            
            OnStateUpdate?.Invoke(_state);
            
            _animator.Play("increment_"+_state.Unlocked);

            // Waits one frame after starting the animation before the game is stopped.
            yield return null;

            if (CheckWin())
            {
                StopGame();
            }
        }

        public override void UpdateState(State state)
        {
            _state = state;
            
            // Every trigger is switched off first so none stays enabled from the previous state.
            for (var i = 0; i < _triggers.Count; i++)
            {
                _triggers[i].SetActive(false);
            }
            
            // Only the trigger at Unlocked is active; none is active once every trigger is
            // cleared.
            if (_state.Unlocked < _triggers.Count)
                _triggers[_state.Unlocked].SetActive(true);

            // Only x and y are restored; z comes from the follower's current transform.
            _follower.transform.position = new Vector3(_state.X, _state.Y, _follower.transform.position.z);
            _follower.InTrigger = _state.InTrigger;

            // With Unlocked at 0 the "decrement_1" clip is played; with 2 it plays "increment_2".
            _animator.Play(_state.Unlocked > 0 ? "increment_" + _state.Unlocked : "decrement_1");
        }

        /// <summary>
        /// Called by the follower when it enters or leaves a trigger; the flag is broadcast so that
        /// a reload restores it.
        /// </summary>
        private void TriggerHandler(bool newValue)
        {
            _state.InTrigger = newValue;
            OnStateUpdate?.Invoke(_state);
        }

        private void OnClickHandler()
        {
            // Clicks outside the active trigger are ignored.
            if (_state.InTrigger)
            {
                Increment();

                if (CheckWin())
                {
                    StopGame();
                }
            }
        }

        /// <summary>
        /// Stops both coroutines so no further saves or decrements happen, disables the follower,
        /// hides the pin and then reports completion. The handles are nulled, so a second call does
        /// not stop anything twice.
        /// </summary>
        private void StopGame()
        {
            if(_saveRoutine != null)
                StopCoroutine(_saveRoutine);
            _saveRoutine = null;
            
            if(_timerRoutine != null)
                StopCoroutine(_timerRoutine);
            _timerRoutine = null;
            
            _follower.Active(false);
            _pin.StopDrag();
            
            OnStageCompleted?.Invoke();
        }

        #region Coroutines

        private IEnumerator SaveRoutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(5f);

                _state.X = _follower.transform.position.x;
                _state.Y = _follower.transform.position.y;
                OnStateUpdate?.Invoke(_state);
            }
        }

        private IEnumerator TimerRoutine()
        {
            while (true)
            {
                // The countdown only runs while something is unlocked; otherwise the loop polls
                // once per frame.
                if (_state != null && _state.Unlocked > 0)
                {
                    yield return new WaitForSeconds(_time);
                    // Each elapsed wait loses one unlock, so the player must click again within
                    // _time seconds to keep progress.
                    Decrement();
                }

                yield return null;
            }
        }

        #endregion

        /// <summary>
        /// Clears the active trigger and advances Unlocked. InTrigger is reset so that a second
        /// click cannot count until the follower reports entering the next trigger.
        /// </summary>
        private void Increment()
        {
            _triggers[_state.Unlocked].SetActive(false);
            _state.Unlocked++;
            _state.InTrigger = false;

            // The timer is restarted instead of left running, so the countdown to the next
            // decrement starts over from this click.
            if (_timerRoutine != null)
                StopCoroutine(_timerRoutine);
            _timerRoutine = null;

            OnStateUpdate?.Invoke(_state);

            _animator.Play("increment_" + _state.Unlocked);

            // After the last trigger nothing is re-enabled and no timer starts.
            if (_state.Unlocked < _triggers.Count)
            {
                _triggers[_state.Unlocked].SetActive(true);
                _timerRoutine = StartCoroutine(TimerRoutine());
            }
        }

        /// <summary>
        /// Reverses one step: the clip for the old count plays (e.g. "decrement_2" when going from
        /// 2 to 1), and the trigger at the new, lower index is re-enabled.
        /// </summary>
        private void Decrement()
        {
            if (_state.Unlocked > 0)
            {
                _triggers[_state.Unlocked].SetActive(false);
                _animator.Play("decrement_" + _state.Unlocked);
                _state.Unlocked--;
                _state.InTrigger = false;
                OnStateUpdate?.Invoke(_state);
                _triggers[_state.Unlocked].SetActive(true);
            }
        }
    }
}
