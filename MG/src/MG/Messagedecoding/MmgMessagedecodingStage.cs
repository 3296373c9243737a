/*
 * Runs a drag-and-drop decoding stage. State.MessagedecodingState records, for each drag object
 * index, the index of the drop zone it sits on, or -1 when it is unplaced. Drag objects report
 * moves through SetDragObjectOnDropZone and RemoveDragObjectFromCurrentDropZone, which write that
 * array and raise OnStateUpdate, and UpdateViewSlots redraws the previews and completion marks
 * from it. The stage is won when the zones of every view slot hold drag objects belonging to that
 * slot. With the timer enabled, a per-frame countdown calls Lose at zero, and a second coroutine
 * reports the state every 5 seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Defense;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MG.Base;

namespace MG.Messagedecoding
{
    public class MmgMessagedecodingStage : AMgStageController<MmgMessagedecodingStage.State>
    {
        #region Data

        /// <summary>
        /// A group of drop zones checked together. It counts as correct when every zone in
        /// DropZones holds a drag object whose ViewSlotNumber equals this slot's index in
        /// _viewSlots. PreviewPositionObject hosts the previews of objects belonging to the slot,
        /// and CompleteMark shows while the slot is correct.
        /// </summary>
        [Serializable]
        public class ViewSlot
        {
            public GameObject PreviewPositionObject;
            public List<DropZoneMessagedecoding> DropZones;
            public GameObject CompleteMark;
        }

        public class State : IMgStageState
        {
            /// <summary>
            /// The index is the drag object's position in _dragObjectMessagedecodings, and the
            /// value is the drop zone's position in _dropZoneMessagedecodings, or -1. For example,
            /// {2, -1, 0} puts object 0 on zone 2, leaves object 1 unplaced and puts object 2 on
            /// zone 0.
            /// </summary>
            public int[]        MessagedecodingState;
            /// <summary>
            /// Seconds left on the countdown. It is part of the reported state, so a restored stage
            /// resumes from it.
            /// </summary>
            public float        Timer;
        }

        public enum StartPositionModeEnum
        {
            withNullPositions,
            withoutNullPositions,
        }

        #endregion
        

        #region Serialize/Unity Fields

        /// <summary>
        /// BeginStage shows this value first when it plays the scroll animation, then counts down
        /// to the saved Timer over _scrollTimerAnimationTime seconds.
        /// </summary>
        [SerializeField] private float _scrollTimerAnimationStartValue = 3600;
        [SerializeField] private float _scrollTimerAnimationTime = 2;
        [SerializeField] private List<DragObjectMessagedecoding>   _dragObjectMessagedecodings;
        [SerializeField] private List<DropZoneMessagedecoding>     _dropZoneMessagedecodings;
        [SerializeField] private List<MgDefenseLineController>    _lines;
        [SerializeField] private StartPositionModeEnum            _startPositionMode;
        [SerializeField] private bool                             _isTimerAvailable;
        [SerializeField] private float _timerStartValue = 600;
        [SerializeField] private TextMeshProUGUI    _timerText;
        [SerializeField] private bool               _isBeginWithScrollTimerAnimation;
        /// <summary>
        /// startState gives the first drop zone of each drag object, and winState is the placement
        /// that Skip writes. Both are indexed like MessagedecodingState, so winState needs at least
        /// as many entries as the state array.
        /// </summary>
        [SerializeField] private int[]              startState = { -1, -1, -1 };
        [SerializeField] private int[]              winState = { 0, 1, 2 };

        [SerializeField] private List<ActionStep>    _onLoseActionSteps;

        [SerializeField] private List<ViewSlot>      _viewSlots;
        [SerializeField] private CanvasGroup         _blackScreen;

        #endregion
        
        #region Public Properties

        public StartPositionModeEnum StartPositionMode => _startPositionMode;

        #endregion

        #region AMgStage Implementation

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        
        /// <summary>
        /// With the timer on, the stage stays locked while the optional scroll animation runs.
        /// endFunction then unlocks, starts the countdown and save coroutines and calls the base,
        /// so onComplete comes only after the animation. The saved Timer is kept in
        /// currentTimerValue because the animation overwrites _state.Timer with its start value.
        /// </summary>
        public override void BeginStage(Action onComplete)
        {
            if (_isTimerAvailable)
            {
                LockController.Instance.Lock(this);
                Action endFunction = ( () => {
                    LockController.Instance.UnLock(this);
                    StartCoroutine(TimerCoroutine());
                    StartCoroutine(SaveCoroutine());
                    base.BeginStage(onComplete);
                } );
                if (_isBeginWithScrollTimerAnimation)
                {
                    float currentTimerValue = _state.Timer;
                    _state.Timer = _scrollTimerAnimationStartValue;
                    UpdateTimerText();
                    // The scroll begins 0.5 s later, so the start value stays on screen briefly
                    // first.
                    ProgramAnimationsManager.StartTimer(0.5f, () => {
                        StartCoroutine(
                            ScrollTimerCoroutine(_scrollTimerAnimationStartValue, currentTimerValue,
                                _scrollTimerAnimationTime, endFunction));
                    });
                }
                else
                {
                    endFunction();
                }
                
            }
            else
            {
                base.BeginStage(onComplete);
            }
        }

        /// <summary>
        /// An empty _viewSlots list counts as a win, and a view slot with no drop zones counts as
        /// correct.
        /// </summary>
        public override bool CheckWin()
        {
            bool res = true;
            for (int i = 0; i < _viewSlots.Count; i++)
            {
                if (!IsViewSlotCorrect(_viewSlots[i]))
                {
                    res = false;
                    break;
                }
            }
            return res;
        }

        public override void EndStage(Action onComplete)
        {
            // Stops the countdown and save coroutines, so neither one can call Lose or raise
            // OnStateUpdate after the stage ends.
            StopAllCoroutines();
            base.EndStage(onComplete);
        }

        public override IMgStageState GetDefaultState()
        {
            // Copies startState into a new array, so later writes to the state do not change the
            // serialized defaults.
            State state = new State();
            state.MessagedecodingState = new int[startState.Length];
            for (int i = 0; i < state.MessagedecodingState.Length; i++)
            {
                state.MessagedecodingState[i] = startState[i];
                state.Timer = _timerStartValue;
            }
            return state;
        }

        public override void Init()
        {
            for (int i = 0; i < _dragObjectMessagedecodings.Count; i++)
            {
                _dragObjectMessagedecodings[i].Init(this);
            }

            foreach (var line in _lines)
                line.UpdateLine(true);
        }

        /// <summary>
        /// Hiding resets the stage to its default state and stops the coroutines. After 0.3 s it
        /// restarts the countdown and save coroutines if the timer is enabled, then calls
        /// onComplete. Showing changes nothing and calls onComplete at once.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (!isVisible)
            {
                _state = (State) GetDefaultState();
                StopAllCoroutines();
                for (int i = 0; i < _dragObjectMessagedecodings.Count; i++)
                {
                    _dragObjectMessagedecodings[i].UpdateState(true);
                }
                ProgramAnimationsManager.StartTimer(0.3f, () =>
                {
                    if (_isTimerAvailable)
                    {
                        StartCoroutine(TimerCoroutine());
                        StartCoroutine(SaveCoroutine());
                    }
                    onComplete?.Invoke();
                });
            }
            else
            {
                onComplete?.Invoke();
            }
        }

        public override IEnumerator Skip(bool isChained)
        {
            // Stopping the coroutines first keeps the countdown from calling Lose while the
            // winning placement is applied.
            StopAllCoroutines();
            
            for (int i = 0; i < _state.MessagedecodingState.Length; i++)
            {
                _state.MessagedecodingState[i] = winState[i];
            }
            
            OnStateUpdate?.Invoke(_state);
            
            for (int i = 0; i < _dragObjectMessagedecodings.Count; i++)
            {
                _dragObjectMessagedecodings[i].UpdateState(true);
            }
            // The 0.3 s wait comes before the previews and marks are redrawn and the win is
            // checked.
            yield return new WaitForSeconds(0.3f);
            
            if (_isTimerAvailable)
            {
                UpdateTimerText();
            }
            UpdateViewSlots();
            
            // CheckWin runs on the placement just written, so Skip completes the stage only when
            // winState satisfies every view slot.
            CheckWinAndOnStageCompleted();
        }
        
        /// <summary>
        /// Locks the stage, runs the lose steps, then fades to full black. Behind the black screen
        /// it resets the state to default, forces any dragged object to drop and redraws
        /// everything, then fades back, unlocks and raises OnStageFailed.
        /// </summary>
        public void Lose()
        {
            LockController.Instance.Lock(this);
            Executor.Execute(_onLoseActionSteps, null, () =>
            {
                _blackScreen.DOFade(1, 0.5f).OnComplete(() =>
                {
                    
                    _state = (State)GetDefaultState();
                    
                    BaseDragNDrop.ForceDrop();
                    for (int i = 0; i < _dragObjectMessagedecodings.Count; i++)
                    {
                        _dragObjectMessagedecodings[i].UpdateState(false);
                    }
                    if (_isTimerAvailable)
                    {
                        UpdateTimerText();
                    }
                   
                    UpdateViewSlots();
                    _blackScreen.DOFade(0, 0.5f).OnComplete(() =>
                    {
                        LockController.Instance.UnLock(this);
                        OnStageFailed?.Invoke();
                    });
                    
                });
            });
            
            
        }

        /// <summary>
        /// Takes the given state as it is and refreshes the drag objects, view slots and timer text
        /// from it. It does not start the timer coroutines; BeginStage does that.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            for (int i = 0; i < _dragObjectMessagedecodings.Count; i++)
            {
                _dragObjectMessagedecodings[i].UpdateState(false);
            }
            UpdateViewSlots();
            if (_isTimerAvailable)
            {
                UpdateTimerText();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A zone's preview is parented to the view slot named by the drag object sitting on it,
        /// not to the slot the zone belongs to, so a wrong placement shows its preview in the
        /// object's own slot. Empty zones hide their preview and take it back under themselves.
        /// </summary>
        public void UpdateViewSlots()
        {
            foreach (var viewSlot in _viewSlots)
            {
                viewSlot.CompleteMark.SetActive(IsViewSlotCorrect(viewSlot));
            }

            for (int i = 0; i < _dropZoneMessagedecodings.Count; i++)
            {
                DragObjectMessagedecoding dragObject = GetDragObjectForDropZone(_dropZoneMessagedecodings[i]);
                if (dragObject != null)
                {
                    _dropZoneMessagedecodings[i].PreviewObject.SetActive(true);
                    _dropZoneMessagedecodings[i].PreviewObject.transform.SetParent(_viewSlots[dragObject.ViewSlotNumber].PreviewPositionObject.transform);
                    _dropZoneMessagedecodings[i].PreviewObject.transform.localPosition = Vector3.zero;
                    _dropZoneMessagedecodings[i].PreviewObject.transform.localRotation = Quaternion.Euler(Vector3.zero);
                    _dropZoneMessagedecodings[i].PreviewObject.transform.localScale = new Vector3(1f,1f,1f);
                }
                else
                {
                    _dropZoneMessagedecodings[i].PreviewObject.SetActive(false);
                    _dropZoneMessagedecodings[i].PreviewObject.transform.SetParent(_dropZoneMessagedecodings[i].transform);
                }
            }
        }

        public void CheckWinAndOnStageCompleted()
        {
            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }
        
        /// <summary>
        /// Linear search by reference that returns -1 for an object not in the list;
        /// GetIdForDragZone does the same for zones.
        /// </summary>
        public int GetIdForDragObject(DragObjectMessagedecoding dragObjectMessagedecoding)
        {
            for (int i = 0; i < _dragObjectMessagedecodings.Count; i++)
            {
                if (_dragObjectMessagedecodings[i] == dragObjectMessagedecoding)
                {
                    return i;
                }
            }

            return -1;
        }
        
        public int GetIdForDragZone(DropZoneMessagedecoding dropZoneMessagedecoding)
        {
            for (int i = 0; i < _dropZoneMessagedecodings.Count; i++)
            {
                if (_dropZoneMessagedecodings[i] == dropZoneMessagedecoding)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// A null zone means the object was dropped outside every zone, and it is stored as -1.
        /// Dropping object 2 on zone 0 writes state[2] = 0.
        /// </summary>
        public void SetDragObjectOnDropZone(DragObjectMessagedecoding dragObjectMessagedecoding, DropZoneMessagedecoding dropZoneMessagedecoding)
        {
            if (dropZoneMessagedecoding != null)
            {
                _state.MessagedecodingState[GetIdForDragObject(dragObjectMessagedecoding)] = GetIdForDragZone(dropZoneMessagedecoding);
                OnStateUpdate?.Invoke(_state);
            }
            else
            {
                _state.MessagedecodingState[GetIdForDragObject(dragObjectMessagedecoding)] = -1;
                OnStateUpdate?.Invoke(_state);
            }
        }
        
        /// <summary>
        /// Does nothing for an object that is not in the list. Otherwise it marks the object
        /// unplaced and reports the state.
        /// </summary>
        public void RemoveDragObjectFromCurrentDropZone(DragObjectMessagedecoding dragObjectMessagedecoding)
        {
            int id = GetIdForDragObject(dragObjectMessagedecoding);
            if (id != -1)
            {
                _state.MessagedecodingState[GetIdForDragObject(dragObjectMessagedecoding)] = -1;
                OnStateUpdate?.Invoke(_state);
            }
        }

        public DropZoneMessagedecoding GetDropZoneForDragObject(DragObjectMessagedecoding dragObjectMessagedecoding)
        {
            int id = _state.MessagedecodingState[GetIdForDragObject(dragObjectMessagedecoding)];
            if (id != -1)
            {
                return _dropZoneMessagedecodings[id];
            }
            return null;
        }
        
        /// <summary>
        /// Scans the state for the first drag object whose entry equals this zone's index. If
        /// several objects point at the same zone, the lowest index is returned, and null is
        /// returned when none does.
        /// </summary>
        public DragObjectMessagedecoding GetDragObjectForDropZone(DropZoneMessagedecoding dropZoneMessagedecoding)
        {
            int id = GetIdForDragZone(dropZoneMessagedecoding);
            for (int i = 0; i < _state.MessagedecodingState.Length; i++)
            {
                if (_state.MessagedecodingState[i] == id)
                {
                    return _dragObjectMessagedecodings[i];
                }
            }
            return null;
        }
        
        public bool IsViewSlotCorrect(ViewSlot viewSlot)
        {
            bool isCorrect = true;
            int viewSlotNumber = _viewSlots.IndexOf(viewSlot);
            foreach (var dropZone in viewSlot.DropZones)
            {
                DragObjectMessagedecoding dragObject = GetDragObjectForDropZone(dropZone);
                if ((dragObject == null) || ((dragObject != null) & (dragObject.ViewSlotNumber != viewSlotNumber)))
                {
                    isCorrect = false;
                    break;
                }
            }
            return isCorrect;
        }
        

        #endregion
        #region Private Methods
        
        /// <summary>
        /// Moves Timer linearly each frame. With start 3600, end 600 and 2 s, after 1 s it shows
        /// 3600 + (600 - 3600) * 1 / 2 = 2100. The last frame can push animationTimer past
        /// animationTime and overshoot, so the value is set exactly to the end before functionEnd
        /// runs.
        /// </summary>
        private IEnumerator ScrollTimerCoroutine(float startTimerValue, float endTimerValue, float animationTime, Action functionEnd)
        {
            float animationTimer = 0;
            while (animationTimer < animationTime)
            {
                animationTimer += Time.deltaTime;
                _state.Timer = startTimerValue + (endTimerValue - startTimerValue) * animationTimer / animationTime;
                UpdateTimerText();
                yield return null;
            }

            _state.Timer = endTimerValue;
            UpdateTimerText();
            
            functionEnd?.Invoke();
        }

        /// <summary>
        /// Counts Timer down by each frame's time. Once it falls below zero it is clamped to 0,
        /// Lose runs once and the loop ends, so the countdown stays stopped until something starts
        /// it again.
        /// </summary>
        private IEnumerator TimerCoroutine()
        {
            while (true)
            {
                _state.Timer -= Time.deltaTime;
                if (_state.Timer < 0)
                {
                    _state.Timer = 0;
                    Lose();
                    break;
                }
                UpdateTimerText();

                yield return null;
            }
        }

        /// <summary>
        /// Formats Timer as hours, minutes and seconds with two digits each. The separators blink:
        /// ':' shows in the first half of each second and a space in the second half. For example,
        /// 3725.3 gives 01:02:05 and 3725.7 gives 01 02 05.
        /// </summary>
        private void UpdateTimerText()
        {
            _timerText.text =
                ((int)_state.Timer / 3600).ToString("00")
                + (_state.Timer % 1 < 0.5f ? ":" : " ")
                + ((int)_state.Timer / 60 % 60).ToString("00")
                + (_state.Timer % 1 < 0.5f ? ":" : " ")
                + ((int)_state.Timer % 60).ToString("00");
        }

        /// <summary>
        /// Reports the state every 5 seconds, so the running Timer reaches OnStateUpdate
        /// subscribers even when nothing is moved.
        /// </summary>
        private IEnumerator SaveCoroutine()
        {
            while (true)
            {
                yield return new WaitForSeconds(5);
                OnStateUpdate?.Invoke(_state);
            }
        }
        #endregion
    }
}
