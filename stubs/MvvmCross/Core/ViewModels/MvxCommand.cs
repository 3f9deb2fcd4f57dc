// Stand-in for MvvmCross 5.1 (not served): commands that views bind to.
using System;
using System.Windows.Input;

namespace MvvmCross.Core.ViewModels
{
    public interface IMvxCommand : ICommand
    {
        void RaiseCanExecuteChanged();
        void Execute();
        bool CanExecute();
    }

    /// <summary>
    /// CanExecuteChanged is raised on the main thread unless ShouldAlwaysRaiseCECOnUserInterfaceThread
    /// is cleared. Execute runs the action only when CanExecute allows it.
    /// </summary>
    public abstract class MvxCommandBase : MvxMainThreadDispatchingObject
    {
        /// <summary>
        /// Handlers are held strongly here; MvvmCross by default holds CanExecuteChanged handlers
        /// weakly.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool ShouldAlwaysRaiseCECOnUserInterfaceThread { get; set; } = true;

        public void RaiseCanExecuteChanged()
        {
            if (ShouldAlwaysRaiseCECOnUserInterfaceThread)
            {
                InvokeOnMainThread(() => CanExecuteChanged?.Invoke(this, EventArgs.Empty));
            }
            else
            {
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public class MvxCommand : MvxCommandBase, IMvxCommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        public void Execute() => Execute(null);
    }

    /// <summary>
    /// The parameter is cast to T; null gives default(T).
    /// </summary>
    public class MvxCommand<T> : MvxCommandBase, IMvxCommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public bool CanExecute() => CanExecute(null);

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute(Cast(parameter));
            }
        }

        public void Execute() => Execute(null);

        /// <summary>
        /// A plain cast: MvvmCross converts the parameter to T first, while here a string passed to
        /// an int command throws InvalidCastException.
        /// </summary>
        private static T Cast(object parameter) => parameter == null ? default(T) : (T)parameter;
    }
}
