/*
 * Runs a stage in which the player finds hidden traces: a magnifying glass follows the mouse, a
 * scaled background moves against it, and clicking a trace item reveals it. Init subscribes to
 * every item's click event and hides both objects. UpdateState rebuilds visibility, colliders and
 * the found count from a per-trace int array in which non-zero means found. BeginStage or
 * SetVisibleForReset starts the coroutine that makes the glass follow the mouse. Each reveal marks
 * the trace in the shared state and raises OnStateUpdate. Once the found count reaches the trace
 * count, completion is raised one second after a click, or 2.5 seconds after a skip.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using Utilities;

namespace MG.TracesExamination
{
    public class MgTracesExaminationStage1Controller : AMgStageController<MgTracesExaminationStageState>
    {
        [SerializeField] private SpriteRenderer _magnifyingGlass;
        [SerializeField] private Transform _magnifiedBackground;
        [SerializeField] private MgTracesExaminationStage1Item [] _traces;
        [SerializeField] private GameObject _traceRevealFX;
        [SerializeField] private AudioClip _traceRevealSFX;
        
        /// <summary>
        /// This is the negative half of the background's x scale, and multiplying the mouse
        /// position by it moves the background the other way; for example, a scale of 4 gives -2,
        /// so a mouse at (1,0) puts the background at (-2,0).
        /// </summary>
        private float _backgroundMoveModifier;

        /// <summary>
        /// Counts revealed traces; CheckWin compares it with the number of trace items.
        /// </summary>
        private int _foundTracesCount;
        
        private Coroutine _stage1Coroutine;
        
        public override event Action<IMgStageState> OnStateUpdate;
        public override event System.Action OnStageFailed = delegate {};
        public override event System.Action OnStageCompleted;

        public override void Init()
        {
            _backgroundMoveModifier = _magnifiedBackground.localScale.x / -2f;
            for (int i = 0; i < _traces.Length; ++i)
            {
                // Each lambda captures its own copy of the index, because all iterations of a for
                // loop share a single loop variable.
                var myIndex = i;
                _traces[i].OnMouseClick += () => OnTraceItemClick(myIndex);
            }
            _magnifyingGlass.gameObject.SetActive(false);
            _magnifiedBackground.gameObject.SetActive(false);
        }

        /// <summary>
        /// A new int array is all zeros, so every trace starts hidden.
        /// </summary>
        public override IMgStageState GetDefaultState()
        {
            return new MgTracesExaminationStageState()
            {
                TraceStates = new int[_traces.Length]
            };
        }

        public override void UpdateState(MgTracesExaminationStageState state)
        {
            _state = state;
            _magnifyingGlass.gameObject.SetActive(true);
            _magnifiedBackground.gameObject.SetActive(true);
            _foundTracesCount = 0;
            // The loop runs over the state array's length and indexes _traces with it, so that
            // array must not be longer than _traces.
            for (var i = 0; i < _state.TraceStates.Length; ++i)
            {
                var trace = _traces[i];
                var originalTraceVisible = _state.TraceStates[i] != 0;
                trace.SetOriginalTraceVisible(originalTraceVisible);
                // A found trace loses its collider, so it can't be clicked again.
                trace.SetColliderEnabled(!originalTraceVisible);
                if (originalTraceVisible)
                {
                    ++_foundTracesCount;
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            EnableMagnifyingGlass();
        }

        private void EnableMagnifyingGlass()
        {
            _magnifyingGlass.DOColor(Color.white, 0.25f);
            _stage1Coroutine = StartCoroutine(UpdateMagnifyingGlass());
        }

        private void DisableMagnifyingGlass()
        {
            _magnifyingGlass.DOColor(Color.clear, 0.25f);
            _magnifiedBackground.gameObject.SetActive(false);
            // Stops the follow loop that EnableMagnifyingGlass started, so the glass stays where
            // it last was while it fades to clear.
            StopCoroutine(_stage1Coroutine);
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible)
            {
                EnableMagnifyingGlass();
            }
            else
            {
                DisableMagnifyingGlass();
            }
            // onComplete runs at once and does not wait for the fades started above.
            onComplete?.Invoke();
        }

        public override void EndStage(Action onComplete)
        {
            DisableMagnifyingGlass();
            base.EndStage(onComplete);
        }

        public override bool CheckWin()
        {
            // The stage is won once the number of found traces equals the number of trace items.
            return _foundTracesCount == _traces.Length; 
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Every trace that is still hidden is revealed without the click sound, and the sound
            // plays once after the loop.
            for (var i = 0; i < _state.TraceStates.Length; ++i)
            {
                if(_state.TraceStates[i] == 0)
                {
                    RevealTrace(i, true);
                }
            }

            if (_traceRevealSFX != null)
            {
                AudioSystem.Instance.PlayEffectSound(_traceRevealSFX);
            }
            // The wait leaves the reveal animations time to show before completion is checked.
            yield return new WaitForSeconds(2.5f);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        private IEnumerator UpdateMagnifyingGlass()
        {
            while (true)
            {
                // While paused, the glass and background stay still, but the loop keeps running.
                if (!TimeManager.Pause)
                {
                    var mousePos = Helpers.GetMouseWorldPositionZeroZ();
                    _magnifyingGlass.transform.position = mousePos;
                    _magnifiedBackground.position = _backgroundMoveModifier * mousePos;
                }

                yield return null;
            }
        }

        private void OnTraceItemClick(int traceIndex)
        {
            if (_traceRevealSFX != null)
            {
                AudioSystem.Instance.PlayEffectSound(_traceRevealSFX);
            }
            RevealTrace(traceIndex, false);

            if (CheckWin())
            {
                if (OnStageCompleted != null)
                {
                    // Completion is raised one second later through a coroutine, not at once.
                    StartCoroutine(DoAfterSecondsCoroutine(OnStageCompleted, 1f));
                }
            }
        }

        /// <summary>
        /// A reveal disables the collider, shows the trace, spawns the reveal effect, increments
        /// the found count and writes the state.
        /// </summary>
        private void RevealTrace(int traceIndex, bool onRevealedItem = false)
        {
           var trace = _traces[traceIndex];
           trace.SetColliderEnabled(false);
           trace.SetOriginalTraceVisible(true);
           if (_traceRevealFX != null)
           {
               // The effect is parented to the revealed trace's transform, so it appears on that
               // trace.
               var fxObject = Instantiate(_traceRevealFX, trace.RevealableTrace);
               fxObject.SetActive(true);
           }

            ++_foundTracesCount;
            // 1 marks the trace as found in the saved state, which passes UpdateState's non-zero
            // test.
            _state.TraceStates[traceIndex] = 1;
            OnStateUpdate?.Invoke(_state);
        }
        private IEnumerator DoAfterSecondsCoroutine(Action callback, float time)
        {
            yield return new WaitForSeconds(time);
            callback?.Invoke();
        }
    }
}
