/*
 * Menu item that carries an ICommand; MenuViewModel runs it with a null parameter, after
 * CanExecute(null), instead of navigating to the destination type.
 */
using System;
using MvvmCross.Platform;
using System.Windows.Input;

namespace Gandalf
{
    public class CommandMenuItemViewModel : MenuItemViewModel
    {
        public CommandMenuItemViewModel(Type destinationViewModelType, ICommand command, object parameterValues = null) 
            : base(destinationViewModelType, parameterValues)
        {
            Command = command;
        }

        public ICommand Command { get; }
    }
}
