// Stand-in for MvvmCross 5.1 (not served): commands whose action is a task.
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// MvvmCross's interface also has Cancel, and its commands accept actions taking a
    /// CancellationToken; this stub offers neither.
    /// </summary>
    public interface IMvxAsyncCommand : IMvxCommand
    {
        Task ExecuteAsync(object parameter = null);
    }

    /// <summary>
    /// While one execution runs, CanExecute is false and further executions are skipped, unless
    /// concurrent executions are allowed. ICommand.Execute starts the task without awaiting it; a
    /// fault is traced.
    /// </summary>
    public abstract class MvxAsyncCommandBase : MvxCommandBase, IMvxAsyncCommand
    {
        private readonly bool _allowConcurrentExecutions;
        private int _running;

        protected MvxAsyncCommandBase(bool allowConcurrentExecutions)
        {
            _allowConcurrentExecutions = allowConcurrentExecutions;
        }

        public bool CanExecute(object parameter)
        {
            return (_allowConcurrentExecutions || Volatile.Read(ref _running) == 0) && CanExecuteImpl(parameter);
        }

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            // Faults are traced and dropped here; MvvmCross's Execute hides only cancellation, so
            // other faults escape.
            _ = RunAsync(parameter, true);
        }

        public void Execute() => Execute(null);

        public Task ExecuteAsync(object parameter = null) => RunAsync(parameter, false);

        protected abstract bool CanExecuteImpl(object parameter);

        protected abstract Task ExecuteImpl(object parameter);

        private async Task RunAsync(object parameter, bool traceFault)
        {
            if (!CanExecuteImpl(parameter))
            {
                return;
            }
            if (_allowConcurrentExecutions)
            {
                Interlocked.Increment(ref _running);
            }
            else if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
            {
                return;
            }
            RaiseCanExecuteChanged();
            try
            {
                await ExecuteImpl(parameter).ConfigureAwait(false);
            }
            catch (Exception e) when (traceFault)
            {
                MvxTrace.Trace(MvxTraceLevel.Error, "MvxAsyncCommand failed: {0}", e);
            }
            finally
            {
                Interlocked.Decrement(ref _running);
                RaiseCanExecuteChanged();
            }
        }
    }

    public class MvxAsyncCommand : MvxAsyncCommandBase
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;

        public MvxAsyncCommand(Func<Task> execute, Func<bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute();

        protected override Task ExecuteImpl(object parameter) => _execute();
    }

    public class MvxAsyncCommand<T> : MvxAsyncCommandBase
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxAsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, bool allowConcurrentExecutions = false)
            : base(allowConcurrentExecutions)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        protected override bool CanExecuteImpl(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        protected override Task ExecuteImpl(object parameter) => _execute(Cast(parameter));

        private static T Cast(object parameter) => parameter == null ? default(T) : (T)parameter;
    }
}
