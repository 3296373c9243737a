/*
 * A composite operation that runs its queued operations one after another in insertion order, each
 * finishing before the next starts.
 */
using System.Collections;
using System.Collections.Generic;

namespace Raldator.MergeDice.Operations
{
    public class OperationQueue : IOperation
    {
        private Queue<IOperation> queue;

        public OperationQueue()
        {
            queue = new Queue<IOperation>();
        }

        public void Clear()
        {
            queue.Clear();
        }

        public void Add(IOperation operation)
        {
            queue.Enqueue(operation);
        }

        public IEnumerator Execute()
        {
            // Iterates without dequeuing, so the same operations run again on every Execute until
            // Clear is called; adding to the queue during a run throws InvalidOperationException.
            foreach (var operation in queue)
            {
                yield return operation.Execute();
            }
        }
    }
}
