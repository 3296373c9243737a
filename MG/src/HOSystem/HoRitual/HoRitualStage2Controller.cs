/*
 * Runs the second ritual stage, where tasks must be completed strictly in TaskList order. Only the
 * current task is shown in the task panel. A countdown runs in two phases: the first coroutine
 * ends at the first deadline and plays warning actions, and the second ends at zero and fails the
 * ritual. The remaining time is saved about once a second, so a reload continues from it. The
 * enemy health shows how many tasks are still left.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using DG.Tweening;
using System.Collections.Generic;

namespace HOSystem.HoRitual {
    public class HoRitualStage2Controller: HOStageWithTaskPanel {
        [SerializeField] private CanvasGroup _timerGroup;
        [SerializeField] private TextMeshProUGUI _timerTxt;
        [SerializeField] private HoRitualHealthView _enemyHealthView;

        [SerializeField] private int _timerSeconds;
        [SerializeField] private int _firstDeadlineSeconds;
        [SerializeField] private List<ActionStep> _firstDeadlineActionList;
        [SerializeField] private List<ActionStep> _finalDeadlineActionList;

        /// <summary>
        /// Minimum number of seconds between saves of the remaining time.
        /// </summary>
        private const int SAVE_TIMER_DELAY = 1;
        
        /// <summary>
        /// The remaining seconds are saved as a whole number under this key, so a reload rounds
        /// down the fraction.
        /// </summary>
        private string TimerStateKey => _hOController.HOName + "_timer";
        private Coroutine _timerCoroutine;

        private float _timerRemainSeconds;
        
        private int _currentTask;
        private int _foundSubtasks;
        
        public override void Init(HOController hOController) {
            base.Init(hOController);
            // Task objects stay hidden until LoadStage shows them.
            foreach (HOTask task in TaskList) {
                foreach (GameObject taskObj in task.ListTaskGameObjects) {
                    HOManager.SetVisibleGameObjectByName(taskObj.name, false);
                }
            }
        }

        public override void LoadStage() {
            base.LoadStage();
            _currentTask = 0;
            // Starts at -1 so the pre-increment gives index 0 for the first task.
            int taskIndex = -1;
            foreach (HOTask task in TaskList) {
                bool isCurrent = ++taskIndex == _currentTask;
                foreach (GameObject taskObj in task.ListTaskGameObjects) {
                    HOManager.SetVisibleGameObjectByName(taskObj.name, true);
                    if (isCurrent && IsEventDone(taskObj.name)) {
                        _foundSubtasks++;
                    }
                }

                // Tasks count as done in list order; tasks after an unfinished one are not counted.
                if (isCurrent && task.ListTaskGameObjects.Count == _foundSubtasks) {
                    _currentTask++;
                    _foundSubtasks = 0;
                }
            }

            UpdateTaskPanel();
            _timerGroup.DOFade(1f, 0.5f);
            
            // Example: with _timerSeconds of 120, the start is 120.9, which displays as 2:00. A
            // saved value replaces it.
            _timerRemainSeconds = _timerSeconds + SAVE_TIMER_DELAY - 0.1f;
            if (SaverAdapter.HasKey(TimerStateKey)) {
                _timerRemainSeconds = SaverAdapter.GetInt(TimerStateKey);
            }
            // If the saved time is already below the first deadline, the loop never runs, and the
            // first deadline fires straight away.
            _timerCoroutine = _hOController.StartCoroutine(TimerUpdateCoroutine(_firstDeadlineSeconds,
                OnFirstDeadlinePassed));

            _enemyHealthView.SetVisible(true);
            // Example: at task 0 or 1 the enemy has 2 hearts, at task 2 it has 1, and at task 3 it
            // has 0.
            _enemyHealthView.SetValue(2 - Math.Max(0, _currentTask - 1));
        }

        private void UpdateTaskPanel() {
            if (_currentTask >= TaskList.Count) {
                return;
            }
            // The panel gets a one-task list, so only the current task is visible.
            HOManager.Instance.TaskPanel.LoadTaskPanel(_hOController.HOName, new List<HOTask>() {TaskList[_currentTask]},  _renamedPanelTitleKey);
        }
        
        public override void TaskFound(GameObject taskGameObject, Action functionEnd) {
            // Objects from other tasks are ignored and only call back, with no penalty.
            if (TaskList[_currentTask].ListTaskGameObjects.Contains(taskGameObject)) {
                _foundSubtasks++;
                base.TaskFound(taskGameObject, functionEnd);
            } else {
                functionEnd?.Invoke();
            }
        }

        protected override void OnTaskFoundAnimationComplete(GameObject taskObj, string taskName, Action callback) {
            base.OnTaskFoundAnimationComplete(taskObj, taskName, callback);
            
            // Progress is checked after the base found animation, so the next task appears only
            // after the last object's animation.
            if (TaskList[_currentTask].ListTaskGameObjects.Count == _foundSubtasks) {
                _foundSubtasks = 0;
                _currentTask++;

                _enemyHealthView.SetValue(2 - Math.Max(0, _currentTask - 1));
                
                UpdateTaskPanel();
            }
        }

        private void OnFirstDeadlinePassed() {
            LockController.Instance.Lock(this);
            Executor.Execute(_firstDeadlineActionList, _hOController.gameObject, () => {
                LockController.Instance.UnLock(this);
            });
            // The second phase keeps the same remaining time and counts it down to zero.
            _timerCoroutine = _hOController.StartCoroutine(TimerUpdateCoroutine(0f, OnStageFailed));
        }
        
        private void OnStageFailed() {
            _timerGroup.DOFade(0f, 0.5f);
            ((HoControllerCustomRitual) _hOController).OnStageFailed();
            LockController.Instance.Lock(this);
            Executor.Execute(_finalDeadlineActionList, _hOController.gameObject, () => {
                LockController.Instance.UnLock(this);
            });
        }

        public override void WinStage(Action functionEnd)
        {
            base.WinStage(functionEnd);
            
            _timerGroup.DOFade(0f, 0.5f);
            _enemyHealthView.SetVisible(false);
            // _timerCoroutine holds whichever of the two timer phases is running, so stopping it
            // ends the countdown.
            _hOController.StopCoroutine(_timerCoroutine);
        }
        
        private IEnumerator TimerUpdateCoroutine(float deadlineTime, Action onComplete) {
            float saveDelta = 0f;
            // The loop runs while the time is at or above the deadline. Example: with a deadline
            // of 30, onComplete fires on the first frame after the time drops below 30.
            while (_timerRemainSeconds >= deadlineTime) {
                var time = TimeSpan.FromSeconds(_timerRemainSeconds);
                _timerTxt.text = time.ToString(@"m\:ss");
                
                // The frame time adds up in saveDelta, so the save happens at most once per second
                // instead of every frame.
                if (saveDelta >= SAVE_TIMER_DELAY) {
                    saveDelta = 0f;
                    SaverAdapter.SetInt(TimerStateKey, (int) _timerRemainSeconds);
                    SaverAdapter.Save();
                }
                _timerRemainSeconds -= Time.deltaTime;
                saveDelta += Time.deltaTime;
                yield return null;
            }

            onComplete?.Invoke();
        }
    }
}
