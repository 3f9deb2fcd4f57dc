/*
 * A base class for rules whose execution is finished from outside the call, using a
 * TaskCompletionSource as a one-shot gate. A derived rule calls Start, triggers its work, then
 * awaits Wait. Complete or Cancel, called from a callback, resolves Wait with true or false. The
 * source is cleared when Wait ends, so IsExecuting is true only between Start and the end of Wait.
 */
using System;
using System.Threading.Tasks;

namespace Gandalf.Managers.StartupManager.Rules
{
    public abstract class RuleAsync : IRuleAsync
    {
        private TaskCompletionSource<bool> _taskCompletionSource;

        public abstract bool ShowInDemoMode { get; }

        public abstract Task<bool> IsMatchAsync();

        public abstract Task<bool> ExecuteAsync();

        public bool IsExecuting
        {
            get
            {
                return _taskCompletionSource != null;
            }
        }

        protected void Start()
        {
            if (_taskCompletionSource != null)
            {
                // A second Start before Wait ends throws, so an instance runs one execution at a
                // time.
                throw new InvalidOperationException("Already started!");
            }
            _taskCompletionSource = new TaskCompletionSource<bool>();
        }

        protected async Task<bool> Wait()
        {
            if (_taskCompletionSource == null)
            {
                throw new InvalidOperationException("Please call Start first!");
            }
            try
            {
                return await _taskCompletionSource.Task;
            }
            finally
            {
                _taskCompletionSource = null;
            }
        }

        protected void Complete()
        {
            // Calls outside an execution are ignored by the null check, and TrySetResult ignores
            // every call after the first result.
            _taskCompletionSource?.TrySetResult(true);
        }

        protected void Cancel()
        {
            _taskCompletionSource?.TrySetResult(false);
        }
    }
}
