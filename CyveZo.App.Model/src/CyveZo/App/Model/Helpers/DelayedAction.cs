using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using CyveZo.App.Common.Logging;

namespace CyveZo.App.Model.Helpers
{
    /// <summary>
    /// Runs one callback after a delay. At most one is pending at a time, and _pending is read and
    /// written only under _asyncLock.
    /// </summary>
    public sealed class DelayedAction : IDisposable
    {
        ~DelayedAction()
        {
            Dispose();
        }

        /// <summary>
        /// Cancels pending operation if such exists.
        /// </summary>
        public void Dispose()
        {
#pragma warning disable CS4014
            Cancel();
#pragma warning restore CS4014
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Executes the action after the specified delay.
        /// If currently waiting - it cancels the previous operation, and starts a new one with the current delay and action.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="action">The action.</param>
        /// <exception cref="ArgumentOutOfRangeException">if delay is less than zero.</exception>
        public void ExecuteDeferred(TimeSpan delay, Action action)
        {
            if (delay < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(delay));
            // Cancelling first signals the waiting call so it returns without running. The new
            // delay then starts from now.
            Cancel();
            // The returned task is discarded, so exceptions thrown by the action never reach the
            // caller.
            ExecuteDelayedAsync(delay, action);
        }

        /// <summary>
        /// Executes the defined task asynchronous after the specified delay.
        /// If currently waiting - it cancels the previous operation, and starts a new one with the current delay and task.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="task">The task.</param>
        /// <exception cref="ArgumentOutOfRangeException">if delay is less than zero.</exception>
        /// Example use:
        /// _delayedAction.ExecuteDelayed(DelayTime, async () => { await _accessoryCompanionControl.SetCompanionControlledAsync(false); });
        public void ExecuteDeferred(TimeSpan delay, Func<Task> task)
        {
            if (delay < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(delay));
            Cancel();
            ExecuteDelayedAsync(delay, task);
        }

        /// <summary>
        /// Executes the action after the specified delay.
        /// If already waiting - it returns without doing anything.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="action">The action.</param>
        /// <exception cref="ArgumentOutOfRangeException">if delay is less than zero.</exception>
        public void ExecuteDelayed(TimeSpan delay, Action action)
        {
            if (delay < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(delay));
            // Without a prior Cancel, a call made while another is pending is dropped, and the
            // earlier action keeps its own schedule.
            ExecuteDelayedAsync(delay, action);
        }

        /// <summary>
        /// Executes the defined task asynchronous after the specified delay.
        /// If already waiting - it returns without doing anything.
        /// </summary>
        /// <param name="delay">The delay.</param>
        /// <param name="task">The task.</param>
        /// <exception cref="ArgumentOutOfRangeException">if delay is less than zero.</exception>
        public void ExecuteDelayed(TimeSpan delay, Func<Task> task)
        {
            if (delay < TimeSpan.Zero) throw new ArgumentOutOfRangeException(nameof(delay));
            ExecuteDelayedAsync(delay, task);
        }

        /// <summary>
        /// Cancels the pending operation if such exists.
        /// The delayed operation will not be executed.
        /// </summary>
        /// <returns>true if operation was cancelled, otherwise false.</returns>
        public bool Cancel()
        {
            // Blocks the calling thread while the lock is taken.
            using (_asyncLock.Lock())
            {
                return CancelPending();
            }
        }

        /// <summary>
        /// Asynchronously cancels the pending operation if such exists.
        /// The delayed operation will not be executed.
        /// </summary>
        /// <returns>true if operation was cancelled, otherwise false.</returns>
        public async Task<bool> CancelAsync()
        {
            using (await _asyncLock.LockAsync())
            {
                return CancelPending();
            }
        }

        private async Task ExecuteDelayedAsync(TimeSpan delay, Action action)
        {
            // False means another call was already pending or this wait was cancelled.
            if (await WaitAsync(delay) == false)
                return;
            // Cleared before the action runs, so the action may schedule its next run, and a
            // Cancel during the action returns false.
            using (await _asyncLock.LockAsync())
                _pending = false;
            action();
        }

        private async Task ExecuteDelayedAsync(TimeSpan delay, Func<Task> task)
        {
            if (await WaitAsync(delay) == false)
                return;
            using (await _asyncLock.LockAsync())
                _pending = false;
            await task();
        }

        private bool CancelPending()
        {
            if (!_pending)
                return false;
            // Clearing here lets a following ExecuteDelayed start at once instead of being
            // dropped.
            _pending = false;
            _asyncCancelEvent.Set();
            return true;
        }

        private async Task<bool> WaitAsync(TimeSpan delay)
        {
            using (await _asyncLock.LockAsync())
            {
                if (_pending)
                    return false;
                _pending = true;
            }

            if (delay == TimeSpan.Zero)
                return true;
            // Reset first so that a Set left over from an earlier cancel does not end this wait
            // immediately.
            _asyncCancelEvent.Reset();
            var waitTask = _asyncCancelEvent.WaitAsync();
            var completedTask = await Task.WhenAny(waitTask, Task.Delay(delay));
            // True only when the delay finished before a cancel signal.
            return completedTask != waitTask;
        }

        private readonly AsyncLock _asyncLock = new AsyncLock();
        private readonly AsyncManualResetEvent _asyncCancelEvent = new AsyncManualResetEvent(false);
        private bool _pending;
    }
}
