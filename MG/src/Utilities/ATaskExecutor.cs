/*
 * Splits executors into an untyped base, which the task runners call, and a typed layer that casts
 * the incoming data to its own data type before handing it to the typed Execute and Load.
 */
using System;

namespace Utilities
{
    public abstract class ATaskExecutor<T> : ATaskExecutor where T : ATaskData
    {
        protected abstract void Execute(T data, Action onComplete);
        protected abstract void Load(T data);

        public override void Execute(ATaskData data, Action onComplete)
        {
            // Data of any other type becomes null through the as cast instead of throwing.
            Execute(data as T, onComplete);
        }

        public override void Load(ATaskData data)
        {
            Load(data as T);
        }
    }

    public abstract class ATaskExecutor
    {
        public abstract void Execute(ATaskData data, Action onComplete);
        public abstract void Load(ATaskData data);

        public virtual void FinalizeAfterQueueCompleted(ATaskData data)
        {
        }
    }
}
