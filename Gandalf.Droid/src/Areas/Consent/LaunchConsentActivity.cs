/*
 * Hosts the consent flow as an activity whose first content is a list of the view model's page
 * elements, each rendered by element type. The header and footer bars are rebound whenever the
 * footer is updated with a new view model. The back button is ignored, so the flow can only be
 * left through its own controls.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Consent.ViewModels;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Activities;
using Gandalf.Droid.Areas.Personal.ROS;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using System.Collections.Generic;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.ViewModels.Common;

namespace Gandalf.Droid.Areas.Consent
{

    public class LaunchConsentActivity : NavigationActivity<ConsentLaunchViewModel>
    {
        private MvxListView content;

        protected override void OnCreate(Bundle bundle)
        {
            // Window features must be requested before content is added, so this call comes before
            // base.OnCreate.
            Window.RequestFeature(WindowFeatures.ContentTransitions);
            base.OnCreate(bundle);
            Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
        }

        protected override void OnPause()
        {
            // Sets the hold and fade-out animations for the transition that happens as this
            // activity pauses.
            this.OverridePendingTransition(Resource.Animation.hold, Resource.Animation.fade_out_animation);
            base.OnPause();
        }

        protected override View GetFirstContentViewToInject()
        {
            SetupHeaderAndFooter(ViewModel);

            // The MvxAdapter given here is replaced by the ROSListAdapter on the next statement.
            content = new MvxListView(this, null,
                new MvxAdapter(this, (IMvxAndroidBindingContext)BindingContext));

            // The adapter picks each row's view from the element's view model type, covering
            // dividers, messages and images.
            content.Adapter = ROSListAdapter.Create(this, (IMvxAndroidBindingContext)this.BindingContext, new Dictionary<System.Type, System.Type> {
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof (MessagePageElementViewModel), typeof (MessageControl) },
                { typeof (ImagePageElementViewModel), typeof (RosImageView) },
            });

            content.ItemsSource = this.ViewModel.PageElements;
            content.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            content.CacheColorHint = SharedThemeManager.LightTheme.Background.ToDroidColor();
            // A zero height and a null divider remove the list's own separators, so only divider
            // elements separate rows.
            content.DividerHeight = 0;
            content.Divider = null;

            return content;
        }

        /// <summary>
        /// Sets up the header and footer bars
        /// </summary>
        /// <param name="viewModel">The view model to bind the bars to.</param>
        protected override void UpdateFooterButtonsWithViewModel(MvvmCross.Core.ViewModels.IMvxViewModel viewModel)
        {
            // When the view model is not a PageViewModelBase, this gives null and
            // SetupHeaderAndFooter leaves both bars unchanged.
            var pageViewModel = viewModel as PageViewModelBase;
            SetupHeaderAndFooter(pageViewModel);
        }

        protected override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            await ViewModel.LoadDataAsync();
        }

        public override void OnBackPressed()
        {
            // Nothing, no going back.
        }

        private void SetupHeaderAndFooter(PageViewModelBase pageViewModelBase)
        {
            if (pageViewModelBase != null)
            {
                // Either bar may be absent, so each one is bound on its own.
                if (_footer != null)
                {
                    _footer.DataContext = pageViewModelBase.Footer;
                }
                if (_header != null)
                {
                    _header.DataContext = pageViewModelBase.Header;
                    // The status view gets the header as its own DataContext in addition to the
                    // header bar itself.
                    _header.Status.DataContext = pageViewModelBase.Header;
                    if (pageViewModelBase is BaseConsentViewModel viewModel)
                    {
                        // Only consent view models set the status visibility; for other page view
                        // models it keeps whatever state it already had.
                        _header.Status.Visibility = viewModel.Header.ShowView ? ViewStates.Visible : ViewStates.Gone;
                    }
                }
            }
        }
    }
}
