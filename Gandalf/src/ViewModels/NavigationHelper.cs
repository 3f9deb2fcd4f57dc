/*
 * Opens and closes view models without needing a view model instance, going straight to the
 * main-thread dispatcher. Each ShowViewModel overload turns its parameters into an MvxBundle and
 * ends in ShowViewModelImpl, which wraps the type and both bundles in an MvxViewModelRequest.
 * Close and ChangePresentation send presentation hints through the same dispatcher. Every entry
 * point returns false when no dispatcher that can present views is registered.
 */
using System;
using System.Collections.Generic;
using MvvmCross.Core.Platform;
using MvvmCross.Core.ViewModels;
using MvvmCross.Core.Views;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;

namespace Gandalf.ViewModels
{
    public static class NavigationHelper
    {
        public static bool ShowViewModel<TViewModel>(object parameterValuesObject, IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            // Anonymous objects become name/value pairs. For example, new { argumentsId = id }
            // gives the key argumentsId, which MvvmCross matches to the Init(Guid argumentsId)
            // parameter of the view model being shown.
            return ShowViewModel(typeof(TViewModel), parameterValuesObject.ToSimplePropertyDictionary(),
                presentationBundle);
        }

        public static bool ShowViewModel<TViewModel>(IDictionary<string, string> parameterValues,
            IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), new MvxBundle(parameterValues.ToSimplePropertyDictionary()),
                presentationBundle);
        }

        public static bool ShowViewModel<TViewModel>(IMvxBundle parameterBundle = null,
            IMvxBundle presentationBundle = null)
            where TViewModel : IMvxViewModel
        {
            return ShowViewModel(typeof(TViewModel), parameterBundle, presentationBundle);
        }

        public static bool ShowViewModel(Type viewModelType, object parameterValuesObject,
            IMvxBundle presentationBundle = null)
        {
            return ShowViewModel(viewModelType, new MvxBundle(parameterValuesObject.ToSimplePropertyDictionary()),
                presentationBundle);
        }

        public static bool ShowViewModel(Type viewModelType, IDictionary<string, string> parameterValues,
            IMvxBundle presentationBundle = null)
        {
            return ShowViewModel(viewModelType, new MvxBundle(parameterValues), presentationBundle);
        }

        public static bool ShowViewModel(Type viewModelType, IMvxBundle parameterBundle = null,
            IMvxBundle presentationBundle = null)
        {
            return ShowViewModelImpl(viewModelType, parameterBundle, presentationBundle);
        }

        public static bool Close(IMvxViewModel viewModel)
        {
            // Closing is sent as a presentation hint, and the platform presenter decides how the
            // view for this view model is removed.
            var hint = new MvxClosePresentationHint(viewModel);
            return ChangePresentation(hint);
        }

        public static bool ChangePresentation(MvxPresentationHint hint)
        {
            MvxTrace.Trace("Requesting presentation change via NavigationHelper");
            var dispatcher =
                MvxSingleton<IMvxMainThreadDispatcher>.Instance as IMvxViewDispatcher;
            // The dispatcher is null when no main-thread dispatcher is registered or the
            // registered one cannot also dispatch views. Nothing is presented in that case.
            if (dispatcher == null)
                return false;

            return dispatcher.ChangePresentation(hint);
        }

        private static bool ShowViewModelImpl(Type viewModelType, IMvxBundle parameterBundle,
            IMvxBundle presentationBundle)
        {
            MvxTrace.Trace("Showing ViewModel {0} via NavigationHelper", viewModelType.Name);
            var dispatcher =
                MvxSingleton<IMvxMainThreadDispatcher>.Instance as IMvxViewDispatcher;
            if (dispatcher == null)
                return false;

            // The framework later hands the parameter bundle to the view model's Init; the
            // presentation bundle goes to the presenter.
            var request = new MvxViewModelRequest(viewModelType, parameterBundle, presentationBundle);
            return dispatcher.ShowViewModel(request);
        }
    }
}
