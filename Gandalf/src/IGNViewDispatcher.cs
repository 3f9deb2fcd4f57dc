/*
 * Declares three view-model events for show, close and refresh. It also declares Android back and
 * next handlers, whose viewModelType defaults to null.
 */
using System;
using MvvmCross.Core.ViewModels;

namespace Gandalf
{
    public interface IGNViewDispatcher
    {
        event EventHandler<ViewModelEventArgs> ShowViewModelCalled;
        event EventHandler<ViewModelEventArgs> CloseCalled;
        event EventHandler<ViewModelEventArgs> RefreshViewModelCalled;


        void OnDroidBackPressed(IMvxViewModel viewModel, Type viewModelType = null);
        void OnDroidNextPressed(IMvxViewModel viewModel, Type viewModelType = null);
    }
}
