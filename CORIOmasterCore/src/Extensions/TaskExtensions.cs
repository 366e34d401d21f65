using System;
using System.Threading;
using System.Threading.Tasks;

namespace CORIOmaster.Core.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Lets a task run on without being awaited; its failure is observed and dropped.
        /// </summary>
        public static void Forget(this Task task)
        {
            task.ContinueWith(t => { _ = t.Exception; }, TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Waits for the task for at most the given time; throws TimeoutException with the message
        /// when it has not ended by then. The task itself goes on.
        /// </summary>
        public static async Task TimeoutAsync(this Task task, int milliseconds, CancellationToken ct, string message)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(ct))
            {
                if (await Task.WhenAny(task, Task.Delay(milliseconds, cts.Token)) != task)
                {
                    ct.ThrowIfCancellationRequested();
                    throw new TimeoutException(message);
                }
                cts.Cancel();
            }
            await task;
        }

        public static async Task<T> TimeoutAsync<T>(this Task<T> task, int milliseconds, CancellationToken ct, string message)
        {
            await ((Task)task).TimeoutAsync(milliseconds, ct, message);
            return await task;
        }
    }
}
