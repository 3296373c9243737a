/*
 * Runs a stage made of event objects, each resolved to an IEventBase and tracked by a value, where
 * a value above 0.9 means done. The state holds one float per event in list order. Each
 * OnChangeValue writes its value into that slot, publishes the state and checks for a win.
 * Loading, skipping and resetting apply values one event at a time, waiting for each SetValue
 * callback before starting the next. The stage is won when no event is below 0.9.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MG.Base;


namespace MG.MgDifferenberdhouses
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MgDifferenberdhouses : AMgStageController<MgDifferenberdhouses.State>
    {

        [SerializeField] private List<MonoBehaviour> _eventObjects = new List<MonoBehaviour>();

        private CanvasGroup _canvasGroup;
        private List<IEventBase> _events = new List<IEventBase>();
        private Coroutine _loadRoutine;
        private Coroutine _resetRoutine;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        public override void Init()
        {
            foreach (var item in _eventObjects)
            {
                // Each listed object must carry an IEventBase component; its position here is its
                // index in the state.
                _events.Add(item.GetComponent<IEventBase>());
            }

            foreach (var item in _events)
            {
                item.Init();
                item.OnChangeValue += OnUpdateState;
            }

            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public override IMgStageState GetDefaultState()
        {
            State defaultState = new State()
            {
                Events = new List<float>()
            };

            for (int i = 0; i < _events.Count; i++)
            {
                defaultState.Events.Add(0);
            }

            return defaultState;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // Restarts the reset if one is already running; showing needs no work and calls
                // back at once.
                if (_resetRoutine != null)
                {
                    StopCoroutine(_resetRoutine);
                    _resetRoutine = null;
                }
                
                _resetRoutine = StartCoroutine(ResetRoutine(() =>
                {
                    onComplete?.Invoke();
                }));
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            // Find returns null when no event is below 0.9, so an empty list also counts as won.
            return _events.Find(x => x.GetValue() < 0.9f) == null;
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Marks every event done and publishes that state, then plays each completion in order
            // as a normal execution rather than a load.
            for (int i = 0; i < _state.Events.Count; i++)
            {
                _state.Events[i] = 1;
            }

            OnStateUpdate?.Invoke(_state);

            bool isLoadingInProgress = false;
            //loading in ordered queue
            for (int i = 0; i < _state.Events.Count; i++)
            {
                // The flag is set before the call because SetValue may run its callback at once,
                // for example when the value is already 1; the while loop then never yields.
                isLoadingInProgress = true;
                _events[i].SetValue(_state.Events[i], onComplete: () => { isLoadingInProgress = false; });
                while (isLoadingInProgress)
                {
                    yield return null;
                }
            }



            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // A new state cancels any load still running, so values from two states are never
            // applied at once.
            if (_loadRoutine != null)
            {
                StopCoroutine(_loadRoutine);
                _loadRoutine = null;
            }
            
            _loadRoutine = StartCoroutine(LoadRoutine(() =>
            {
                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }));
        }
        
        private void OnUpdateState(IEventBase current)
        {
            int index = _events.FindIndex(x => x == current);

            // A sender that is not in the list leaves the state unchanged, but the state is still
            // published and a win is still checked.
            if (index > -1)
            {
                _state.Events[index] = current.GetValue();
            }

            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
        private IEnumerator ResetRoutine(Action onComplete = null)
        {
            bool isAnimationPlaying = false;

            // Walks backwards, undoing later events first (the reverse of the loading order), and
            // touches only events above 0.9.
            for (int i = _events.Count - 1; i > -1; i--)
            {
                if (_state.Events[i] > 0.9f)
                {
                    isAnimationPlaying = true;
                    _events[i].SetValue(0, onComplete: () => { isAnimationPlaying = false; });

                    while (isAnimationPlaying)
                    {
                        yield return null;
                    }
                }
            }
            
            // Publishes a fresh all-zero state; _state itself keeps the old values until
            // UpdateState replaces it.
            OnStateUpdate?.Invoke(GetDefaultState());
            onComplete?.Invoke();
        }

        private IEnumerator LoadRoutine(Action onComplete = null)
        {
            bool isLoadingInProgress = false;
            //loading in ordered queue
            for (int i = 0; i < _state.Events.Count; i++)
            {
                isLoadingInProgress = true;
                // The true argument makes each event load its completion steps rather than execute
                // them; the final callback checks for a win once every value is applied.
                _events[i].SetValue(_state.Events[i], onComplete: () => { isLoadingInProgress = false; }, true);
                while (isLoadingInProgress)
                {
                    yield return null;
                }
            }

            onComplete?.Invoke();
        }

        [System.Serializable]
        public class State : IMgStageState
        {
            public List<float> Events;
        }
    }
}
