/*
 * Runs a list of tasks one after another, moving on only when each executor reports completion,
 * and tracks at most one sequence at a time. Execute replaces any running sequence, each
 * completion callback advances the index, and running past the last task finalizes every task in
 * the list before invoking the caller's callback. Interrupting or force-completing also finalizes
 * all tasks but never invokes that callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public class TaskQueue : TaskManualExecutor
    {
        private TaskSequence _activeSequence;

        public bool IsActive => _activeSequence != null && _activeSequence.IsActive;

        public TaskQueue(IEnumerable<ATaskExecutor> taskExecutors) : base(taskExecutors) { }

        public void Execute(IReadOnlyList<ATaskData> tasks, Action onComplete = null)
        {
            InterruptActive();
            // The list is copied, and CurrentTaskIndex starts at -1 so the first ExecuteNextTask
            // lands on index 0; an empty list completes at once.
            _activeSequence = new TaskSequence(tasks.ToList(), onComplete);

            ExecuteNextTask(_activeSequence);
        }

        private void OnSequenceComplete()
        {
            // The field is cleared before finalizing and calling back, so a callback that starts a
            // new sequence is not wiped out.
            var sequence = _activeSequence;
            _activeSequence = null;

            FinalizeTasks(sequence.Tasks);
            
            sequence.OnComplete?.Invoke();
        }

        /// <summary>
        /// Tasks in sequence after active will be loaded immediately without start execution.
        /// </summary>
        public void ForceCompleteActive()
        {
            if (_activeSequence == null)
            {
                return;
            }

            // Steps past the running task so only the tasks after it are loaded: with four tasks
            // and index 1 running, tasks 2 and 3 are loaded.
            _activeSequence.CurrentTaskIndex++;

            for (var i = _activeSequence.CurrentTaskIndex; i < _activeSequence.Tasks.Count; i++)
            {
                var task = _activeSequence.Tasks[i];
                Load(task);
            }

            InterruptActive();
        }

        public void InterruptActive()
        {
            if (_activeSequence == null)
            {
                return;
            }

            // An inactive sequence makes any completion callback arriving later stop in
            // ExecuteNextTask instead of running further tasks.
            _activeSequence.IsActive = false;
            FinalizeTasks(_activeSequence.Tasks);
            _activeSequence = null;
        }

        private void ExecuteTask(TaskSequence sequence)
        {
            if (sequence.Tasks == null || sequence.CurrentTaskIndex >= sequence.Tasks.Count)
            {
                sequence.CurrentExecutor = null;

                if (sequence.IsActive)
                {
                    // An interrupted sequence has already been finalized, so it neither finalizes
                    // again nor calls its callback.
                    OnSequenceComplete();    
                }

                return;
            }

            ATaskData taskData = sequence.Tasks[sequence.CurrentTaskIndex];
            // The callback captures this sequence rather than _activeSequence, so a late callback
            // from a replaced sequence only touches that old object.
            sequence.CurrentExecutor = base.Execute(taskData, () =>
            {
                ExecuteNextTask(sequence);
            });
        }
        
        private void ExecuteNextTask(TaskSequence sequence)
        {
            if (sequence == null || !sequence.IsActive)
            {
                Log.Warning(Log.LogType.All, "Sequence is inactive, stop execution", null);
                return;
            }
            
            sequence.CurrentTaskIndex++;

            ExecuteTask(sequence);
        }

        public void Load(IReadOnlyList<ATaskData> tasks)
        {
            foreach (var task in tasks)
            {
                base.Load(task);
            }
        }

        private void FinalizeTasks(IReadOnlyList<ATaskData> tasks)
        {
            foreach (var task in tasks)
            {
                FinalizeTaskExecutor(task);
            }
        }
    }
}
