/*
 * Shows the wiring the queue expects: register executors first, then hand it an array of data
 * objects, here a single background task queued at construction.
 */
using System.Collections.Generic;


namespace Utilities
{
    internal sealed class ExampleController
    {
        private TaskQueue _queue;

        public ExampleController()
        {
            List<ATaskExecutor> taskExecutors = new() {new SetBackgroundExecutor(null), };
            _queue = new TaskQueue(taskExecutors);
            _queue.Execute(new [] { new SetBackgroundExecutor.Data() { Sprite = null, }, });
        }
    }
}
