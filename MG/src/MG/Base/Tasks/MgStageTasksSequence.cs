/*
 * Runs a list of stage tasks one after another. Each task is given a callback that advances to the
 * next, and the completion action fires after the last task. Construction starts the sequence at
 * once, and Kill stops it. Static helpers call Init or Load on a whole list.
 */
using System;
using System.Collections.Generic;

namespace MG.Base.Tasks {
    public sealed class MgStageTasksSequence {
        public bool IsActive { get; private set; }

        private event Action _onComplete;

        private int _currentIndex;

        private IReadOnlyList<AMgStageTask> _tasks;

        public MgStageTasksSequence(
            IReadOnlyList<AMgStageTask> tasks,
            Action onComplete
        ) {
            // With a null list, completion is invoked synchronously during construction, so the
            // caller's onComplete runs before the constructor returns.
            _onComplete += onComplete;

            if (tasks == null) {
                Log.Warning(Log.LogType.TechDesign, "Passed null stage tasks list");
                _onComplete?.Invoke();
                return;
            }

            _tasks = tasks;

            IsActive = true;
            _currentIndex = 0;
            ExecuteCurrentTask();
        }

        /// <summary>
        /// Calls Kill on every task, whether it has finished, is running or has not started.
        /// </summary>
        public void Kill() {
            if (_tasks != null) {
                foreach (var step in _tasks) {
                    step.Kill();
                }
            }

            IsActive = false;
            _onComplete = null;
        }

        private void ExecuteCurrentTask() {
            // An empty list completes immediately, at the first call.
            if (_currentIndex >= _tasks.Count) {
                OnSequenceComplete();
                return;
            }

            var task = _tasks[_currentIndex];

            // A story-only task counts as finished at once in replay. Tasks that finish
            // synchronously chain through recursion within the same call.
            if (task.IsStoryModeOnly && PlayerInfo.Instance.IsStoryMode == false) {
                OnTaskComplete();
                return;
            }

            task.Execute(OnTaskComplete);
        }

        private void OnTaskComplete() {
            // After Kill, a late callback from a running task is ignored, so no further task
            // starts.
            if (IsActive == false) {
                return;
            }

            _currentIndex++;
            ExecuteCurrentTask();
        }

        private void OnSequenceComplete() {
            IsActive = false;
            _onComplete?.Invoke();
        }

        public static void LoadTasks(IReadOnlyList<AMgStageTask> tasks) {
            if (tasks == null) {
                Log.Warning(Log.LogType.TechDesign, "Passed null stage tasks list");
                return;
            }

            foreach (var step in tasks) {
                step.Load();
            }
        }

        public static void InitTasks(IReadOnlyList<AMgStageTask> tasks) {
            if (tasks == null) {
                Log.Warning(Log.LogType.TechDesign, "Passed null stage tasks list");
                return;
            }

            foreach (var step in tasks) {
                step.Init();
            }
        }
    }
}
