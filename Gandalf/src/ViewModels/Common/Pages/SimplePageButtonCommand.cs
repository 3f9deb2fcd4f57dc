/*
 * Page button command built from two delegates. The constructor rejects a null execute or
 * canExecute with ArgumentNullException, and the two overrides pass the page view model given by
 * the base command to those delegates.
 */
using System;

namespace Gandalf.ViewModels.Common.Pages
{
    public class SimplePageButtonCommand : PageButtonCommand
    {
        private readonly Action<PageViewModelBase> _execute;
        private readonly Func<PageViewModelBase, bool> _canExecute;

        public SimplePageButtonCommand(Action<PageViewModelBase> execute, Func<PageViewModelBase, bool> canExecute)
        {
            this._execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this._canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        protected override bool CanExecuteImpl(PageViewModelBase model)
        {
            return this._canExecute(model);
        }

        protected override void ExecuteImpl(PageViewModelBase model)
        {
            this._execute(model);
        }
    }
}
