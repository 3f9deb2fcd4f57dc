using System;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Model.Helpers
{
    /// <summary>
    /// Supports starting an action that may not execute immediately, 
    /// optionally execute an action after a dealyed time unless canceled, cancel 
    /// the delayed action, execute an action if not canceled.
    /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
    /// other threads.</para>
    /// </summary>
    public class DelayedAction
    {
        /// <summary>
        /// _asyncLock guards _pending. A single cancel event serves every wait, so at most one
        /// action is tracked as pending at a time.
        /// </summary>
        private readonly AsyncLock _asyncLock = new AsyncLock();
        private readonly AsyncManualResetEvent _asyncCancelEvent = new AsyncManualResetEvent(false);
        /// <summary>
        /// Set from the moment a wait starts until the work is about to run or is canceled. While
        /// it is true, further delayed calls are dropped.
        /// </summary>
        private bool _pending = false;

        /// <summary>
        /// Execute a given <paramref name="action"/> after a specified <paramref name="delay"/>.
        /// If the action is canceled, the action will not be executed.
        /// <para>This method doesn't wait for the delay time before returning.</para>
        /// <para>Note that any new call to this method will cancel any pending
        /// delayed action.</para>
        /// <para>After an action has been executed, <see cref="ExecuteDeferred"/> may
        /// be called again.</para>
        /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
        /// other threads.</para>
        /// </summary>
        /// <param name="delay">Work start delay after completing current Task</param>
        /// <param name="action">Work for later</param>
        public void ExecuteDeferred(TimeSpan delay, Action action)
        {
            // Zero is allowed and runs the work without waiting on the cancel event.
            if (delay < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("delay");
            }

            // Canceling first frees the pending slot, so the new work replaces the old one instead
            // of being dropped by WaitAsync.
            Cancel();
            // Not awaited, so this returns before the delay ends, and exceptions from the work are
            // never raised to the caller.
            ExecuteDelayedAsync(delay, action);
        }

        /// <summary>
        /// Execute a given <paramref name="task"/> after a specified <paramref name="delay"/>.
        /// If the task is canceled, the task will not be executed.
        /// <para>This method doesn't wait for the delay time before returning.</para>
        /// <para>Note that any new call to this method will cancel any pending
        /// delayed action.</para>
        /// <para>After an action has been executed, <see cref="ExecuteDeferred"/> may
        /// be called again.</para>
        /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
        /// other threads.</para>
        /// </summary>
        /// <param name="delay">Work start delay after completing current Task</param>
        /// <param name="task">Work to delay</param>
        public void ExecuteDeferred(TimeSpan delay, Func<Task> task)
        {
            if (delay < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("delay");
            }

            Cancel();
            ExecuteDelayedAsync(delay, task);
        }

        /// <summary>
        /// Execute a given <paramref name="action"/> after a specified <paramref name="delay"/>.
        /// If the action is canceled, the action will not be executed.
        /// <para>This method doesn't wait for the delay time before returning.</para>
        /// <para>Note that any new call to this method will not cancel any pending
        /// delayed action.</para>
        /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
        /// other threads.</para>
        /// </summary>
        /// <param name="delay">Work start delay after completing current Task</param>
        /// <param name="action">Work for later</param>
        public void ExecuteDelayed(TimeSpan delay, Action action)
        {
            if (delay < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("delay");
            }

            // There is no cancel here. If work is already pending, this call's work is dropped
            // rather than queued.
            ExecuteDelayedAsync(delay, action);
        }

        /// <summary>
        /// Execute a given <paramref name="task"/> after a specified <paramref name="delay"/>.
        /// If the task is canceled, the task will not be executed.
        /// <para>This method doesn't wait for the delay time before returning.</para>
        /// <para>Note that any new call to this method will not cancel any pending
        /// delayed action.</para>
        /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
        /// other threads.</para>
        /// </summary>
        /// <param name="delay">Work start delay after completing current Task</param>
        /// <param name="task">Work to delay</param>
        public void ExecuteDelayed(TimeSpan delay, Func<Task> task)
        {
            if (delay < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("delay");
            }

            ExecuteDelayedAsync(delay, task);
        }

        /// <summary>
        /// Cancel the pending delayed action.
        /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
        /// other threads.</para>
        /// </summary>
        /// <returns>True if the action was canceled, false otherwise.</returns>
        public bool Cancel()
        {
            // Blocks the calling thread until the lock is free; async callers use CancelAsync.
            using (_asyncLock.Lock())
            {
                return CancelPending();
            }
        }

        /// <summary>
        /// Cancel the pending delayed action.
        /// <para>The <see cref="Cancel"/> and <see cref="CancelAsync"/> may be called by 
        /// other threads.</para>
        /// </summary>
        /// <returns>True if the action was canceled, false otherwise.</returns>
        public async Task<bool> CancelAsync()
        {
            using (await _asyncLock.LockAsync())
            {
                return CancelPending();
            }
        }

        private async Task ExecuteDelayedAsync(TimeSpan delay, Action action)
        {
            var doExecute = await WaitAsync(delay);

            if (doExecute)
            {
                using (await _asyncLock.LockAsync())
                {
                    // Cleared before the work runs, so the work may schedule new work, and a
                    // Cancel made while it runs returns false.
                    _pending = false;
                }

                action();
            }
        }

        private async Task ExecuteDelayedAsync(TimeSpan delay, Func<Task> task)
        {
            var doExecute = await WaitAsync(delay);

            if (doExecute)
            {
                using (await _asyncLock.LockAsync())
                {
                    _pending = false;
                }

                await task();
            }
        }

        /// <summary>
        /// The caller must hold _asyncLock. Returns false when nothing is pending, so two calls
        /// cancel at most once.
        /// </summary>
        private bool CancelPending()
        {
            if (_pending)
            {
                _pending = false;
                _asyncCancelEvent.Set();
                return true;
            }
            else
            {
                return false;
            }
        }

        private async Task<bool> WaitAsync(TimeSpan delay)
        {
            using (await _asyncLock.LockAsync())
            {
                // Another action already holds the pending slot, so this one never runs.
                if (_pending)
                {
                    return false;
                }
                else
                {
                    _pending = true;
                }
            }

            // Returns at once without touching the cancel event.
            if (delay == TimeSpan.Zero)
            {
                return true;
            }

            // The event stays set after an earlier cancel. Resetting it first stops that old
            // signal from ending this wait immediately.
            _asyncCancelEvent.Reset();

            var waitTask = _asyncCancelEvent.WaitAsync();
            // Whichever finishes first wins. A cancel completes waitTask before the delay, and the
            // work is skipped.
            var completedTask = await Task.WhenAny(waitTask, Task.Delay(delay));

            if (completedTask == waitTask)
            {
                // Canceled
                return false;
            }
            else
            {
                return true;
            }
        }
    }
}
