/*
 * Event data naming the view model being shown and its view type. The single-argument constructor
 * uses the view model's runtime type, and a null view model gives a null ViewType.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
    public class ViewShowingEventArgs : EventArgs
    {
        public readonly Type ViewType;

        public IMvxViewModel ViewModel;

        public ViewShowingEventArgs(IMvxViewModel viewModel) : this(viewModel?.GetType(), viewModel)
        {
        }

        public ViewShowingEventArgs(Type viewType, IMvxViewModel viewModel)
        {
            ViewType = viewType;
            ViewModel = viewModel;
        }
    }
}
