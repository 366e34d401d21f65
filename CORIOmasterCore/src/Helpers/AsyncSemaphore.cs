/*
 * Limits concurrent holders using a count and a first-in, first-out queue of pending waiters, and
 * hands out awaitable tasks instead of blocking threads. WaitAsync takes a free slot or queues a
 * waiter. Release passes its slot straight to the oldest waiter, or adds it back to the count when
 * no one is waiting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CORIOmaster.Core.Helpers
{
    public class AsyncSemaphore
    {
        private static readonly Task _completed = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _waiters = new Queue<TaskCompletionSource<bool>>();
        private int _currentCount;

        public AsyncSemaphore(int initialCount)
        {
            if (initialCount < 0)
            {
                throw new ArgumentOutOfRangeException("initialCount");
            }

            _currentCount = initialCount;
        }

        public Task WaitAsync()
        {
            lock (_waiters)
            {
                if (_currentCount > 0)
                {
                    _currentCount--;
                    // A free slot returns one shared task that is already complete, so nothing new
                    // is allocated.
                    return _completed;
                }
                else
                {
                    var waiter = new TaskCompletionSource<bool>();
                    _waiters.Enqueue(waiter);
                    return waiter.Task;
                }
            }
        }

        public void Release()
        {
            TaskCompletionSource<bool> toRelease = null;
            lock (_waiters)
            {
                if (_waiters.Count > 0)
                    toRelease = _waiters.Dequeue();
                else
                    _currentCount++;
            }
            // The waiter is completed outside the lock, so continuations that SetResult runs
            // synchronously do not execute while the lock is held.
            if (toRelease != null)
                toRelease.SetResult(true);
        }
    }
}
