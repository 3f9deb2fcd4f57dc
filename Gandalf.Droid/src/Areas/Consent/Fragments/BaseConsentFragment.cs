/*
 * Builds the view for a consent page fragment as a ListViewWithFab bound to the fragment's view
 * model. It also ties the view model's EvaluateViewSize event to that view's ConsentWebViewHelper.
 * The handler is first attached in OnCreateView. Each OnStart re-attaches it and each OnStop
 * detaches it, so size events reach the view only while the fragment is started. Data loading
 * begins as soon as the view model is attached.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Gandalf.Consent.ViewModels;
using Gandalf.Droid.Areas.Terms;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.Consent.Fragments
{
    public abstract class BaseConsentFragment<TViewModel> : MvxFragment<TViewModel>
    where TViewModel : PageViewModelBase
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view returned by the base call is discarded, and the ListViewWithFab built below
            // becomes the fragment's view instead.
            base.OnCreateView(inflater, container, savedInstanceState);
            var cell = new ListViewWithFab(Context)
            {
                DataContext = ViewModel
            };

            if (ViewModel is BaseConsentViewModel viewModel)
            {
                viewModel.EvaluateViewSize += cell.ConsentWebViewHelper.OnEvaluateViewSize;
            }

            return cell;
        }

        public override void OnStart()
        {
            base.OnStart();
            if (ViewModel is BaseConsentViewModel viewModel && View is ListViewWithFab cell)
            {
                // OnCreateView has already subscribed before the first OnStart, so removing before
                // adding keeps exactly one subscription. Without the removal, the helper would run
                // twice per event.
                viewModel.EvaluateViewSize -= cell.ConsentWebViewHelper.OnEvaluateViewSize;
                viewModel.EvaluateViewSize += cell.ConsentWebViewHelper.OnEvaluateViewSize;
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            if (ViewModel is BaseConsentViewModel viewModel && View is ListViewWithFab cell)
            {
                // Events raised between OnStop and the next OnStart are not delivered to the view.
                viewModel.EvaluateViewSize -= cell.ConsentWebViewHelper.OnEvaluateViewSize;
            }
        }

        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The load starts when the view model is attached, and the override returns before the
            // load completes.
            await ViewModel.LoadDataAsync();
        }

        /// <summary>
        /// Each concrete fragment returns pairs that map a page element view model type to the view
        /// type that displays it.
        /// </summary>
        protected abstract Dictionary<Type, Type> GetViewModelToViewMapper();
    }
}
