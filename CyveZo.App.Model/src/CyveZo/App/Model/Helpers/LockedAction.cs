/*
 * Runs an action or task while holding one async lock shared by all calls on the instance, so the
 * guarded work never overlaps. Each call waits at most the given time for the lock. It returns
 * false if the wait is cancelled before the lock is taken, and true once the work has completed.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace Model.Helpers
{
    public sealed class LockedAction
    {
        public Task<bool> Execute(Action action)
        {
            // Passes TimeSpan.Zero as the wait, so the token source is created with no delay
            // before it cancels.
            return Execute(TimeSpan.Zero, action);
        }

        public Task<bool> Execute(Func<Task> task)
        {
            return Execute(TimeSpan.Zero, task);
        }

        public async Task<bool> Execute(TimeSpan waitTime, Action action)
        {
            if (action == null) throw new ArgumentNullException(nameof(action));

            var cts = new CancellationTokenSource(waitTime);
            try
            {
                using (await _asyncLock.LockAsync(cts.Token))
                {
                    action();
                    return true;
                }
            }
            catch (TaskCanceledException) when (cts.IsCancellationRequested)
            {
                System.Diagnostics.Debug.WriteLine("LockedAction cancelled!");
                return false;
            }
        }

        public async Task<bool> Execute(TimeSpan waitTime, Func<Task> task)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));

            var cts = new CancellationTokenSource(waitTime);
            try
            {
                using (await _asyncLock.LockAsync(cts.Token))
                {
                    await task();
                    return true;
                }
            }
            catch (TaskCanceledException) when (cts.IsCancellationRequested)
            {
                System.Diagnostics.Debug.WriteLine("LockedAction cancelled!");
                return false;
            }
        }

        private readonly AsyncLock _asyncLock = new AsyncLock();
    }
}
