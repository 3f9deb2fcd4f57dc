// Stand-in for MvvmCross 5.1 (not served): navigation from view models through the view dispatcher.
using System;
using System.Collections.Generic;
using MvvmCross.Core.Platform;
using MvvmCross.Core.Views;
using MvvmCross.Platform.Core;

namespace MvvmCross.Core.ViewModels
{
    /// <summary>
    /// Shows and closes view models through the platform's view dispatcher (the main-thread
    /// dispatcher when it is also an IMvxViewDispatcher); without one nothing happens and false is
    /// returned.
    /// </summary>
    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        protected IMvxViewDispatcher ViewDispatcher => MvxSingleton<IMvxMainThreadDispatcher>.Instance as IMvxViewDispatcher;

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterValuesObject, presentationBundle);
        }

        protected bool ShowViewModel<TViewModel>(IDictionary<string, string> parameterValues, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterValues, presentationBundle);
        }

        protected bool ShowViewModel(Type viewModelType, object parameterValuesObject = null, IMvxBundle presentationBundle = null)
        {
            var dispatcher = ViewDispatcher;
            if (dispatcher == null)
            {
                return false;
            }
            var parameterBundle = new MvxBundle(parameterValuesObject.ToSimplePropertyDictionary());
            return dispatcher.ShowViewModel(new MvxViewModelRequest(viewModelType, parameterBundle, presentationBundle));
        }

        protected bool Close(IMvxViewModel viewModel)
        {
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        protected bool ChangePresentation(MvxPresentationHint hint)
        {
            var dispatcher = ViewDispatcher;
            return dispatcher != null && dispatcher.ChangePresentation(hint);
        }
    }
}
