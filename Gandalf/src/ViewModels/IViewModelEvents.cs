/*
 * Completion event with a bool result, raised through a method that takes the sender.
 */
using System;

namespace Gandalf.ViewModels
{
    public interface IViewModelEvents
    {
        event EventHandler<Boolean> ViewModelCompletedWithResult;

        void RaiseViewModelCompletedWithResult(object sender, Boolean result);
    }
}
