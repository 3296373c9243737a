/*
 * Mutable state of one queued run: its tasks, the index of the task in progress, that task's
 * executor and whether the queue still drives it.
 */
using System;
using System.Collections.Generic;

namespace Utilities
{
    public class TaskSequence
    {
        public Action OnComplete;

        private IReadOnlyList<ATaskData> _tasks;

        public int CurrentTaskIndex = -1;
        public ATaskExecutor CurrentExecutor;
        public bool IsActive = true;

        public IReadOnlyList<ATaskData> Tasks => _tasks;

        public TaskSequence(IReadOnlyList<ATaskData> tasks, Action onComplete)
        {
            _tasks = tasks;
            OnComplete = onComplete;
        }
    }
}
