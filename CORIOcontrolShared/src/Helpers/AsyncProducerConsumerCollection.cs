using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CORIOcontrol.Shared.Helpers
{
    /// <summary>
    /// Async queue: Take returns a task that completes at once if an item is queued, otherwise when
    /// the next Add arrives; waiters are served first-in, first-out.
    /// </summary>
    public class AsyncProducerConsumerCollection<T>
    {
        readonly Queue<T> _collection = new Queue<T>();
        readonly Queue<TaskCompletionSource<T>> _waiting = new Queue<TaskCompletionSource<T>>();

        /// <summary>
        /// Add an item to the collection.
        /// If any thread is blocked due to a Take operation,
        /// it will be woken up.
        /// Wake up is done by setting a result to the completion source
        /// and hence serves as a notification mechanism.
        /// Which is better than busy-waiting!
        /// </summary>
        /// <param name="item"></param>
        public void Add(T item)
        {
            TaskCompletionSource<T> tcs = null;
            lock (_collection)
            {
                // While a taker is waiting, the item goes straight to that taker and is never
                // queued.
                if (_waiting.Count > 0)
                    tcs = _waiting.Dequeue();
                else
                    _collection.Enqueue(item);
            }
            if (tcs != null)
                tcs.TrySetResult(item);
        }

        /// <summary>
        /// This method returns a Task that will complete when it's able to successfully
        /// grab an item from the collection. If no items are there, it'll wait for notification
        /// that new items have become available.
        /// </summary>
        /// <returns>T</returns>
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
        /// Take all enqueued elements at once, clearing the queue; pending waiters stay queued for
        /// the next Add.
        /// </summary>
        /// <returns></returns>
        public List<T> TakeAll()
        {
            lock (_collection)
            {
                List<T> toReturn = _collection.ToList();
                _collection.Clear();
                return toReturn;
            }
        }
    }
}
