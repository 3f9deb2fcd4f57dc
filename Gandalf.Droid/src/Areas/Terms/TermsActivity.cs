/*
 * A terms screen without a title bar whose first content view is a ListViewWithFab sharing the
 * activity's view model. OnCreate binds the header, its status and the footer to the view model,
 * and the footer's visibility to ShowFooter. Data loads once the view model is set. The back
 * button is ignored, so this screen cannot be left with it.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Activities;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.Terms;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Droid.Areas.Terms
{
    public class TermsActivity : NavigationActivity<TermsViewModel>
    {

        protected override void OnCreate(Bundle bundle)
        {
            // Android requires window features to be requested before content is added, so this
            // runs ahead of base.OnCreate.
            Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);

            base.OnCreate(bundle);
            Window.DecorView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            var set = this.CreateBindingSet<TermsActivity, TermsViewModel>();
            set.Bind(_header).To(vm => vm.Header);
            // The status element is bound to the same Header object as the header itself.
            set.Bind(_header.Status).To(vm => vm.Header);

            set.Bind(_footer).To(vm => vm.Footer);
            set.Bind(_footer)
                .For("Visible")
                .To(vm => vm.ShowFooter);
            set.Apply();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override View GetFirstContentViewToInject()
        {
            return new ListViewWithFab(this) { DataContext = ViewModel };
        }

        protected override void UpdateFooterButtonsWithViewModel(IMvxViewModel viewModel)
        {
            var viewModelBase = viewModel as PageViewModelBase;
            // The header and footer are only updated once they exist; until then they are skipped.
            if (_footer != null)
            {
                _footer.DataContext = viewModelBase.Footer;
            }
            if (_header != null)
            {
                _header.DataContext = viewModelBase.Header;
                _header.Status.DataContext = viewModelBase.Header;
            }
        }

        /// <summary>
        /// The method returns at the await, and the load finishes after base handling of the new
        /// view model.
        /// </summary>
        protected override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            await ViewModel.LoadDataAsync();
        }

        /// <summary>
        /// Not calling the base method stops a back press from finishing the activity.
        /// </summary>
        public override void OnBackPressed()
        {
            // Suppress back button
        }
    }
}
