/*
 * Routes task data to the executor registered for it and lets callers run, load or finalize single
 * tasks; the queue builds on it. The constructor fixes the type-to-executor table, and every later
 * call looks up the exact runtime type of the data object, so a subclass of a data type needs its
 * own executor.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utilities
{
    public class TaskManualExecutor
    {
        private Dictionary<Type, ATaskExecutor> _taskExecutors;

        public TaskManualExecutor(IEnumerable<ATaskExecutor> taskExecutors)
        {
            _taskExecutors = new Dictionary<Type, ATaskExecutor>();
            foreach (var taskExecutor in taskExecutors)
            {
                // The key is the first generic argument of the executor's direct base class, so an
                // executor must derive straight from ATaskExecutor<T>; otherwise First throws on
                // the empty array. Two executors for one data type make Add throw.
                var type = taskExecutor.GetType().BaseType.GetGenericArguments();
                _taskExecutors.Add(type.First(), taskExecutor);
            }
        }
        
        public IEnumerable<ATaskExecutor> GetExecutors()
        {
            return _taskExecutors.Values;
        }

        public ATaskExecutor GetExecutorByDataType(Type type)
        {
            return _taskExecutors[type];
        }

        /// <summary>
        /// The wrapper lets executors call onComplete unconditionally even when the caller passed
        /// null.
        /// </summary>
        public void ExecuteSingle(ATaskData taskData, Action onComplete = null)
        {
            Execute(taskData, () => { onComplete?.Invoke(); });
        }

        public void LoadSingle(ATaskData taskData)
        {
            Load(taskData);
        }

        protected ATaskExecutor Execute(ATaskData taskData, Action onComplete)
        {
            var type = taskData.GetType();
            var taskExecutor = _taskExecutors[type];
            taskExecutor.Execute(taskData, onComplete);
            return taskExecutor;
        }

        protected void Load(ATaskData taskData)
        {
            var type = taskData.GetType();

            _taskExecutors[type].Load(taskData);
        }

        public void FinalizeTaskExecutor(ATaskData taskData)
        {
            var type = taskData.GetType();

            _taskExecutors[type].FinalizeAfterQueueCompleted(taskData);
        }

        /// <summary>
        /// Unlike GetExecutorByDataType and the lookups above, which throw for an unregistered
        /// type, this returns null.
        /// </summary>
        public ATaskExecutor GetExecutor(Type type)
        {
            if (_taskExecutors.TryGetValue(type, out var executor))
            {
                return executor;
            }

            return null;
        }
    }
}
