/*
 * A queue whose Take returns a task. Add hands an item straight to the oldest waiting taker if
 * there is one, and otherwise stores it. Take returns a completed task for a stored item, or a
 * pending task queued in _waiting. One lock on _collection guards both queues.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CORIOcontrol.Shared.Helpers
{
    /// <summary>
    /// Ensure to store all data was enquequed from another thread.
    /// </summary>
    public class AsyncProducerConsumerCollection<T>
    {
        private readonly Queue<T> _collection = new Queue<T>();
        private readonly Queue<TaskCompletionSource<T>> _waiting =
            new Queue<TaskCompletionSource<T>>();

        public void Add(T item)
        {
            TaskCompletionSource<T> tcs = null;
            lock (_collection)
            {
                if (_waiting.Count > 0)
                    tcs = _waiting.Dequeue();
                else
                    _collection.Enqueue(item);
            }
            // The result is set outside the lock, so a taker's continuation, which may run inline,
            // does not run while the lock is held.
            if (tcs != null)
                tcs.TrySetResult(item);
        }

        public Task<T> Take()
        {
            lock (_collection)
            {
                if (_collection.Count > 0)
                    return Task.FromResult(_collection.Dequeue());
                var tcs = new TaskCompletionSource<T>();
                _waiting.Enqueue(tcs);
                return tcs.Task;
            }
        }

        /// <summary>
        /// Returns only stored items, in queue order, or an empty list when there are none.
        /// </summary>
        public List<T> TakeAll()
        {
            lock (_collection)
            {
                var localCollectionList = _collection.ToList();
                _collection.Clear();

                // Waiting takers stay queued for the next Add.

                return localCollectionList;
            }
        }
    }
}
