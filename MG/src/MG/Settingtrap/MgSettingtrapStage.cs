/*
 * Runs a timed clicking stage. One random task image is shown while falling objects spawn from a
 * coroutine. A click circle reports clicks: a correct click removes the ready falling objects of
 * the matching type, advances a counter and shrinks the top padding of a RectMask2D progress bar
 * toward zero. Wrong clicks run steps, and every _numberOfWrongClicks of them take progress back.
 * Optional progress events run step lists once when the counter reaches their thresholds, and run
 * their reset steps in reverse order when progress falls below those thresholds or the stage is
 * hidden. Init must run before UpdateState, since it captures the bar's start padding and
 * per-click step.
 */
using MG.Base;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace MG.Settingtrap
{
    public class MgSettingtrapStage : AMgStageController<MgSettingtrapStage.State>
    {
        [Serializable]
        public class ProgressEvent
        {
            [Tooltip("Number of correct clicks needed to be reached to execute steps.")]
            public int NumberOfCorrectClicks;
            [Tooltip("Steps that will be executed once the specified number of correct clicks reached.")]
            public List<ActionStep> Steps;
            [Tooltip("Steps that will be executed on reset if the specified number of correct clicks were reached before.")]
            public List<ActionStep> ResetSteps;
        }
        /// <summary>
        /// ClicksCounter stays between 0 and _numberOfNeededClicks. WrongClicksCounter counts wrong
        /// clicks since the last penalty.
        /// </summary>
        public class State : IMgStageState
        {
            public int ClicksCounter;
            public int WrongClicksCounter;
        }

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageFailed = () => { };
        public override event Action OnStageCompleted;

        [SerializeField] private Image[] _taskImages;
        [SerializeField] private MgSettingtrapClickObject[] _clickCircles;
        [SerializeField] private int _numberOfNeededClicks;        
        [SerializeField] private float _minTimeBetweenSpawning;
        [SerializeField] private RectMask2D _progressBar;
        [SerializeField] private GameObject[] _fallingObjectPrefabs;
        [SerializeField] private Transform _fallingObjectsParent;
        [SerializeField] private AudioClip _clickAudio;
        [Tooltip("Choose if some progress event needs to be executed after specific number of correct clicks.")]
        [SerializeField] private bool _addProgressEvents;
        [SerializeField] private ProgressEvent[] _progressEvents;
        [Header("On wrong image click")]
        [SerializeField] private List<ActionStep> _stepsOnEachWrongClick;
        [Tooltip("Number of wrong clicks needed to decrease progress bar value.")]
        [SerializeField] private int _numberOfWrongClicks;
        [Tooltip("How many correct clicks will be removed from progress bar.")]
        [SerializeField] private int _clicksToMinusFromProgress;
        
        /// <summary>
        /// Index of the visible task image. Click ids are compared with it in IsCorrectClick and
        /// used as prefab indices in OnCorrectClick, so task images, click circles and prefabs
        /// share one numbering.
        /// </summary>
        private int _currentTaskId;
        private Coroutine _spawningCoroutine;
        private const float FADE_DURATION = 0.3f;
        /// <summary>
        /// Holds one list per prefab of its spawned objects. Entries that Unity has destroyed
        /// compare equal to null and are pruned in OnCorrectClick.
        /// </summary>
        private List<MgSettingtrapFallingObject>[] _instantiatedObjects;
        /// <summary>
        /// Top padding removed per correct click. For example, a start of 400 with 20 needed clicks
        /// gives 20 per click.
        /// </summary>
        private float _progressBarStep;
        private float _progressBarStartValue;
        /// <summary>
        /// Allocated only when _addProgressEvents is set. Every read sits behind that flag, either
        /// directly or through GetProgressEventToExecute returning -1.
        /// </summary>
        private bool[] _isProgressEventExecuted;

        public override void Init()
        {
            if (_addProgressEvents)
            {
                _isProgressEventExecuted = new bool[_progressEvents.Length];
            }
            _instantiatedObjects = new List<MgSettingtrapFallingObject>[_fallingObjectPrefabs.Length];
            for (int i = 0; i < _instantiatedObjects.Length; i++)
            {
                _instantiatedObjects[i] = new List<MgSettingtrapFallingObject>();
            }
            for (int i = 0; i < _clickCircles.Length; i++)
            {
                _clickCircles[i].Init(i, this);
            }
            // The starting top padding is the empty bar, and 0 is the full bar.
            _progressBarStartValue = _progressBar.padding.w;
            _progressBarStep = _progressBar.padding.w / _numberOfNeededClicks;
        }
        public override IMgStageState GetDefaultState()
        {
            var state = new State()
            {
                ClicksCounter = 0,
                WrongClicksCounter = 0
            };
            return state;
        }
        public override void UpdateState(State state)
        {
            _state = state;
            // For example, with start 400, step 20 and 5 clicks, the padding becomes 300.
            var value = _progressBarStartValue - _progressBarStep * _state.ClicksCounter;
            _progressBar.padding = new Vector4(0, 0, 0, value);
            for (int i = 0; i < _taskImages.Length; i++)
            {
                _taskImages[i].color = new Color(1, 1, 1, 0);
            }
            // Every state load shows a freshly chosen random task.
            _currentTaskId = UnityEngine.Random.Range(0, _taskImages.Length);
            _taskImages[_currentTaskId].color = new Color(1, 1, 1, 1);

            if (_addProgressEvents)
            {
                for (int i = 0; i < _progressEvents.Length; i++)
                {
                    // Events already reached are marked done and their steps loaded. Events not
                    // yet reached are marked pending.
                    if (_state.ClicksCounter >= _progressEvents[i].NumberOfCorrectClicks)
                    {
                        _isProgressEventExecuted[i] = true;
                        Executor.Load(_progressEvents[i].Steps, null);
                    }
                    else
                    {
                        _isProgressEventExecuted[i] = false;
                    }
                }
            }                      
        }
        public override void BeginStage(Action onComplete)
        {
            base.BeginStage(onComplete);
            // Spawning runs until EndStage stops it.
            _spawningCoroutine = StartCoroutine(Spawning());
        }
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                // Hiding drains the bar back to its start value, then resets every executed
                // progress event before calling onComplete. Showing completes at once.
                StartCoroutine(MoveProgressBar(_progressBarStartValue, true, () =>
                {
                    if (_addProgressEvents)
                    {
                        StartCoroutine(ResetProgressEventsRoutine(true, onComplete));
                    }
                    else
                    {
                        onComplete?.Invoke();
                    }
                }));
            }
            else
            {
                onComplete?.Invoke();
            }
        }
        /// <summary>
        /// Walks the events from last to first so that later events are undone before earlier ones.
        /// Each reset waits for its steps' completion callback before the next one starts. With
        /// forceResetAll every executed event resets; otherwise only those whose threshold is above
        /// the current counter reset.
        /// </summary>
        private IEnumerator ResetProgressEventsRoutine(bool forceResetAll, Action onComplete = null)
        {
            bool readyForTheNextStep;
            for (int i = _progressEvents.Length - 1; i > -1; i--)
            {
                readyForTheNextStep = false;
                if (_isProgressEventExecuted[i] &&
                    (forceResetAll || _state.ClicksCounter < _progressEvents[i].NumberOfCorrectClicks))
                {
                    _isProgressEventExecuted[i] = false;
                    Executor.Execute(_progressEvents[i].ResetSteps, null,
                        () => { readyForTheNextStep = true; });
                }
                else
                {
                    readyForTheNextStep = true;
                }
                yield return new WaitWhile(() => { return !readyForTheNextStep; });
            }
            onComplete?.Invoke();
        }
        public override void EndStage(Action onComplete)
        {
            if (_spawningCoroutine != null)
            {
                StopCoroutine(_spawningCoroutine);
                _spawningCoroutine = null;
            }
            base.EndStage(onComplete);
        }
        public override bool CheckWin()
        {
            // Exact equality holds because OnCorrectClick never raises the counter past the goal
            // and Skip sets it to the goal.
            return _state.ClicksCounter == _numberOfNeededClicks;
        }
        public override IEnumerator Skip(bool isChained)
        {
            // Jumps the counter to the goal. Each pending event in order then gets the bar moved
            // to its threshold, has its steps run and is waited on. Finally the bar fills to 0 and
            // the win check fires completion.
            _state.ClicksCounter = _numberOfNeededClicks;
            OnStateUpdate?.Invoke(_state);
            if (_addProgressEvents)
            {
                bool readyForTheNextStep;
                for (int i = 0; i < _progressEvents.Length; i++)
                {
                    readyForTheNextStep = false;
                    if (!_isProgressEventExecuted[i])
                    {
                        // For example, a threshold of 10 with start 400 and step 20 gives 200.
                        var value = _progressBarStartValue - _progressBarStep * _progressEvents[i].NumberOfCorrectClicks;
                        yield return StartCoroutine(MoveProgressBar(value, false));
                        _isProgressEventExecuted[i] = true;
                        Executor.Execute(_progressEvents[i].Steps, null, 
                            () => { readyForTheNextStep = true; });
                    }
                    else
                    {
                        readyForTheNextStep = true;
                    }
                    yield return new WaitWhile(() => { return !readyForTheNextStep; });
                }
                yield return StartCoroutine(MoveProgressBar(0, true));
            }
            else
            {
                yield return StartCoroutine(MoveProgressBar(0, true));
            }            
        }
        private MgSettingtrapFallingObject InstantiateFallingObject(GameObject prefab)
        {
            return Instantiate(prefab, _fallingObjectsParent).GetComponent<MgSettingtrapFallingObject>();
        }
        /// <summary>
        /// Moves the top padding 100 units per second toward newValue, snaps exactly onto it,
        /// invokes the callback, then optionally checks for a win. If the padding already equals
        /// newValue, the loop is skipped and the snap and callback run in the same frame.
        /// </summary>
        private IEnumerator MoveProgressBar(float newValue, bool shouldCheckWin = true, Action callback = null)
        {
            // The direction is fixed once. Padding below the target grows (the bar empties),
            // otherwise it shrinks (the bar fills).
            int direction = _progressBar.padding.w - newValue < 0 ? 1 : -1;
            float speed = 100 * direction;                    
            while ((_progressBar.padding.w > newValue && direction == -1) || (_progressBar.padding.w < newValue && direction == 1))
            {
                _progressBar.padding += new Vector4(0, 0, 0, speed * Time.deltaTime);
                yield return null;
            }
            _progressBar.padding = new Vector4(0, 0, 0, newValue);
            callback?.Invoke();           
            if (shouldCheckWin && CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        private IEnumerator Spawning()
        {
            while (true)
            {
                // Waits before each spawn, including the first, then instantiates one prefab
                // chosen at random.
                yield return new WaitForSeconds(_minTimeBetweenSpawning);
                int id = UnityEngine.Random.Range(0, _fallingObjectPrefabs.Length);
                _instantiatedObjects[id].Add(InstantiateFallingObject(_fallingObjectPrefabs[id]));
            }
        }
        public bool IsCorrectClick(int id)
        {
            // The click sound plays for every click. A click is correct only when its id matches
            // the task and the bar is not yet full.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_clickAudio);
            return _currentTaskId == id && _state.ClicksCounter < _numberOfNeededClicks;
        }
        public void OnWrongClick()
        {
            _state.WrongClicksCounter++;
            Executor.Execute(_stepsOnEachWrongClick, null, null);
            // For example, with a threshold of 3, a penalty of 2 and counter 5, the third wrong
            // click drops the counter to 3, moves the bar back and resets events whose threshold
            // is above 3. The counter never goes below 0.
            if (_state.WrongClicksCounter >= _numberOfWrongClicks)
            {
                _state.WrongClicksCounter = 0;
                _state.ClicksCounter -= _clicksToMinusFromProgress;
                if (_state.ClicksCounter < 0)
                {
                    _state.ClicksCounter = 0;
                }
                var value = _progressBarStartValue - _progressBarStep * _state.ClicksCounter;
                // No win check here, since progress only decreases.
                StartCoroutine(MoveProgressBar(value, false));
                if (_addProgressEvents)
                {
                    StartCoroutine(ResetProgressEventsRoutine(false));
                }
            }
            OnStateUpdate?.Invoke(_state);
        }
        public void OnCorrectClick(int id)
        {
            bool correct = false;
            // Iterates backwards so that RemoveAt does not skip entries. Each ready object counts
            // as its own correct click, so two ready objects of one type add two clicks, up to the
            // goal.
            for (int i = _instantiatedObjects[id].Count - 1; i > -1; i--)
            {
                if (_instantiatedObjects[id][i] == null)
                {
                    _instantiatedObjects[id].RemoveAt(i);
                }
                else if (_instantiatedObjects[id][i].IsReadyToRemove())
                {                    
                    correct = true;
                    _instantiatedObjects[id][i].RemoveCircle(FADE_DURATION);
                    _instantiatedObjects[id].RemoveAt(i);
                    if (_state.ClicksCounter < _numberOfNeededClicks)
                    {
                        _state.ClicksCounter++;
                        var value = _progressBarStartValue - _progressBarStep * _state.ClicksCounter;
                        OnStateUpdate?.Invoke(_state);
                        StartCoroutine(MoveProgressBar(value));
                    }                    
                }
            }
            // A new task is chosen only if at least one object was removed.
            if (correct)
            {
                SetNewTask();
            }
        }
        private void SetNewTask()
        {
            _taskImages[_currentTaskId].DOFade(0, FADE_DURATION).OnComplete(
                () =>
                {
                    // The new index is picked after the fade-out and may repeat the old one.
                    _currentTaskId = UnityEngine.Random.Range(0, _taskImages.Length);
                    _taskImages[_currentTaskId].DOFade(1, FADE_DURATION);
                });
            // At most one progress event starts per correct click, and input stays locked until
            // its steps finish.
            int eventIndex = GetProgressEventToExecute();
            if (eventIndex != -1)
            {
                LockController.Instance.Lock(this);
                _isProgressEventExecuted[eventIndex] = true;
                Executor.Execute(_progressEvents[eventIndex].Steps, null, () =>
                {
                    LockController.Instance.UnLock(this);
                });
            }
        }
        /// <summary>
        /// Returns the lowest-indexed event that has not been executed and whose threshold is
        /// reached, or -1 when there is none or progress events are disabled.
        /// </summary>
        private int GetProgressEventToExecute()
        {
            if (!_addProgressEvents)
            {
                return -1;
            }
            for (int i = 0; i < _progressEvents.Length; i++)
            {
                if (!_isProgressEventExecuted[i] && _state.ClicksCounter >= _progressEvents[i].NumberOfCorrectClicks)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
