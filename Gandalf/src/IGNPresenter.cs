/*
 * Exposes the currently shown view model and an OnViewShowing event carrying ViewShowingEventArgs.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
    public interface IGNPresenter
    {
        IMvxViewModel CurrentShownViewModel { get; }

        event EventHandler<ViewShowingEventArgs> OnViewShowing;
    }
}
