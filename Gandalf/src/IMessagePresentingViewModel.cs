/*
 * Lets a view model present an exception, or a titled message at a MessageLevel, each as an
 * awaitable task.
 */
using System;
using Common.ErrorHandling;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
    public interface IMessagePresentingViewModel
    {
        System.Threading.Tasks.Task PresentErrorAsync(Exception ex);
        System.Threading.Tasks.Task PresentMessageAsync(MessageLevel level, string title, string message);
    }
}
