/*
 * A command bound to one view model at construction. CanExecute and Execute ignore their parameter
 * and call the stored delegates with that model. The constructor throws ArgumentNullException when
 * either delegate is null.
 */
using System;
using MvvmCross.Core.ViewModels;
using Common;

namespace Gandalf.ViewModels.Common
{
    public class ToolbarButtonCommand<T> : IMvxCommand where T : MvxViewModel
    {
        private readonly Action<T> execute;

        private Func<T, bool> canExecute;
        private T viewModel;

        public ToolbarButtonCommand(T model, Action<T> execute, Func<T, bool> canExecute)
        {
            if (execute == null) throw new ArgumentNullException("execute");
            if (canExecute == null) throw new ArgumentNullException("canExecute");

            this.canExecute = canExecute;
            this.execute = execute;
            viewModel = model;
        }

        public bool CanExecute(object parameter)
        {
            return CanExecute();
        }

        public void Execute(object parameter)
        {
            Execute();
        }

        /// <summary>
        /// Raised only by RaiseCanExecuteChanged. Nothing here fires it when the model changes.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute()
        {
            return canExecute(viewModel);
        }

        public void Execute()
        {
            execute(viewModel);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged.Raise(this);
        }
    }
}
