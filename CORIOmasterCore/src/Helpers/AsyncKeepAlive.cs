/*
 * Produces a task that completes with false once the given number of milliseconds pass without a
 * Poke. WaitAsync starts the timer and returns the shared task. Each Poke cancels the pending
 * delay and starts a fresh one, so only a delay that runs uninterrupted reaches the continuation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace CORIOmaster.Core.Helpers
{
    public class AsyncKeepAlive
    {
        private TaskCompletionSource<bool> _waiter =
            new TaskCompletionSource<bool>();
        private int _timeout;
        private CancellationTokenSource _ctsResetDelay;

        public AsyncKeepAlive(int timeout)
        {
            _timeout = timeout;
        }

        public Task WaitAsync()
        {
            Poke();
            return _waiter.Task;
        }

        public void Poke()
        {
            if (_ctsResetDelay != null)
            {
                _ctsResetDelay.Cancel();
            }
            _ctsResetDelay = new CancellationTokenSource();
            // A cancelled delay skips the continuation because of OnlyOnRanToCompletion, so
            // earlier timers never complete the waiter.
            Task.Delay(_timeout, _ctsResetDelay.Token)
                .ContinueWith(t =>
                {
                    if (!_waiter.Task.IsCompleted)
                    {
                        _waiter.SetResult(false);
                    }
                },
                    CancellationToken.None,
                    TaskContinuationOptions.OnlyOnRanToCompletion | TaskContinuationOptions.ExecuteSynchronously,
                    TaskScheduler.Default);
        }
    }
}
