/*
 * Links an IMvxCommand and a fixed argument to a caller's execute handler and an enabled-state
 * callback. Construction subscribes to the command's CanExecuteChanged, then Setup raises that
 * event once so the callback gets the current CanExecute value right away. After Dispose the
 * subscription is removed, and both handlers throw ObjectDisposedException if they are still
 * invoked.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Common
{
	public class CommandBinding : IDisposable
	{
		private EventHandler executeHandler;

		private const string DisposedMessage = "CommandBinding is disposed and cannot be used";

		private bool isDisposed;

		protected CommandBinding (IMvxCommand command, object argument)
		{
            if (command == null)
                throw new ArgumentNullException(nameof(command));

			Command = command;
			Argument = argument;

            Command.CanExecuteChanged += Command_CanExecuteChanged;
        }

        public CommandBinding(IMvxCommand command, object argument, EventHandler executeHandler, Action<bool> canExecuteChangedAction) 
            : this(command, argument)
		{
            if (canExecuteChangedAction == null)
                throw new ArgumentNullException(nameof(canExecuteChangedAction));

            if (executeHandler == null)
                throw new ArgumentNullException(nameof(executeHandler));

			ExecuteHandler = executeHandler;
			CanExecuteChangedAction = canExecuteChangedAction;

			Setup();
		}

		protected EventHandler ExecuteHandler
		{
			get { return executeHandler; }
			set 
			{
				// The stored delegate gets HandleExecuteEventHandler appended, so invoking
				// ExecuteHandler runs the caller's handler and then Command.Execute(Argument).
				if (executeHandler != null)
					executeHandler -= HandleExecuteEventHandler;
				
				executeHandler = value; 

				if (executeHandler != null)
					executeHandler += HandleExecuteEventHandler;
			}
		}

		protected Action<bool> CanExecuteChangedAction { get; set; }

		protected object Argument { get; set; }

		protected IMvxCommand Command { get; set; }

		protected void HandleExecuteEventHandler(object sender, EventArgs e)
		{
			if(isDisposed)
				throw new ObjectDisposedException(DisposedMessage);

			Command.Execute(Argument);
		}

		private void Command_CanExecuteChanged(object sender, EventArgs e)
		{
			if(isDisposed)
				throw new ObjectDisposedException(DisposedMessage);
				
			// The callback receives CanExecute(Argument), so the state it gets reflects this
			// binding's argument, not whatever raised the event.
			if (CanExecuteChangedAction != null)
				CanExecuteChangedAction(Command.CanExecute(Argument));
        }

		protected void Setup()
		{
			Command.RaiseCanExecuteChanged();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls do nothing; the finalizer path only marks the instance
			// disposed and leaves the command untouched.
			if (isDisposed) return;

			if (disposing) 
			{
				Command.CanExecuteChanged -= Command_CanExecuteChanged;
				Command = null;

				executeHandler -= HandleExecuteEventHandler;
				executeHandler = null;
			}

			isDisposed = true;
		}

		~CommandBinding()
		{
			Dispose(false);
		}
	}
}
