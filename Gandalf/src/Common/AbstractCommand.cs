/*
 * Base for MvvmCross commands whose parameter is cast to a typed model before each check or run.
 * The ICommand entry points store the parameter in Model, and the parameterless CanExecute and
 * Execute then pass Model to the abstract hooks. While IsRunning is set, CanExecute reports false
 * whatever the hook says, and each change of IsRunning raises CanExecuteChanged so bound controls
 * query it again.
 */
using System;
using System.Threading.Tasks;
using Common;
using Common.ErrorHandling;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Common
{
    public abstract class AbstractCommand<T> : IMvxCommand
    {
        bool isRunning;

        protected abstract bool CanExecuteImpl(T model);

        protected abstract void ExecuteImpl(T model);

        protected T Model { get; set; }

        protected bool IsRunning
        {
            get { return this.isRunning; }
            set
            {
                // Raises only on an actual change, so repeated BeginRunning calls notify once.
                if (value == this.isRunning)
                    return;

                this.isRunning = value;
                this.RaiseCanExecuteChanged();
            }
        }

        protected virtual void BeginRunning()
        {
            this.IsRunning = true;
        }

        protected virtual void StopRunning()
        {
            this.IsRunning = false;
        }

        /// <summary>
        /// Shows the error through the given view model when there is one; otherwise logs it at
        /// Error level through the LogManager singleton.
        /// </summary>
        protected async Task PresentErrorAsync(Exception ex, LogSource source, IMessagePresentingViewModel vm = null)
        {
            if (vm != null)
                await vm.PresentErrorAsync(ex);

            else
            {
                var logManager = await Singleton.Get<LogManager>();
                logManager.PresentException(ex, MessageLevel.Error, source);
            }
        }

        #region ICommand implementation

        void SetModel(object parameter)
        {
            // A null parameter becomes default(T); any other value is cast directly, so a
            // parameter of another type throws InvalidCastException.
            if (parameter == null)
                this.Model = default(T);

            else
                this.Model = (T)parameter;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            this.SetModel(parameter);

            return this.CanExecute();
        }

        public void Execute(object parameter)
        {
            this.SetModel(parameter);
            this.Execute();
        }
        #endregion

        #region IMvxCommand implementation

        public void RaiseCanExecuteChanged()
        {
            this.CanExecuteChanged.Raise(this, EventArgs.Empty);
        }

        /// <summary>
        /// Uses whatever Model the last CanExecute or Execute call stored.
        /// </summary>
        public void Execute()
        {
            this.ExecuteImpl(this.Model);
        }

        public bool CanExecute()
        {
            return !this.IsRunning && this.CanExecuteImpl(this.Model);
        }
        #endregion
    }
}
