using Android.App;
using Android.Content.PM;
using Android.OS;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.FittingRating;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.Core;
using System.Linq;

namespace Gandalf.Droid.Areas.Personal.FittingRating
{
    [Activity(
     Theme = "@style/LightTheme",
     ScreenOrientation = ScreenOrientation.Portrait,
     ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
     LaunchMode = LaunchMode.SingleTop)]
    public class FittingRatingActivity : GNBaseActivity<FittingRatingParentViewModel>
    {
        /// <summary>
        /// Hosts the header, the footer and the current page fragment of the rating flow.
        /// </summary>
        public PageControl PageControl { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            // Discarding the saved state means the activity never restores fragments from a
            // previous instance; pages are rebuilt from the view model instead.
            bundle = null;
            base.OnCreate(bundle);

            PageControl = new PageControl(this);
            SetContentView(PageControl);

            var set = this.CreateBindingSet<FittingRatingActivity, FittingRatingParentViewModel>();
            set.Bind(PageControl.Header).To(vm => vm.HeaderViewModel);
            set.Bind(PageControl.Footer).To(vm => vm.FooterViewModel);
            set.Apply();
        }

        /// <summary>
        /// The flow is full-screen and back navigation is disabled.
        /// </summary>
        public override void OnBackPressed()
        {
            // Do nothing on back button
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Seems like the very first time this gets called happens
            // before anything is on the fragment stack
            if (SupportFragmentManager.Fragments == null) return;

            // This seems to happen when navigating to a new page, but
            // the view model does not yet point to the new page even
            // though the close/open fragment animation has already started
            if (ViewModel == null) return;

            // A page counts as shown when a fragment's cache tag equals the full type name of the
            // view model's current page.
            var currentPage = SupportFragmentManager.Fragments.FirstOrDefault(x => x != null && ((MvxFragment)x).UniqueImmutableCacheTag == ViewModel.CurrentPage.FullName);

            // If no fragment matches, for example after returning to the activity, the view model
            // is asked to show its current page again.
            if (currentPage == null)
            {
                ViewModel.UpdateCurrentPage();
            }
        }

        protected override void OnPause()
        {
            // Must run before base.OnPause so the exit animation applies to this transition.
            OverridePendingTransition(Resource.Animation.abc_shrink_fade_out_from_bottom, Resource.Animation.abc_fade_out);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // The view model is disposed here because it lives exactly as long as this activity.
            if (ViewModel != null) ViewModel.DisposeIfDisposable();
            base.OnDestroy();
        }

        public override bool Show(MvxViewModelRequest request, Bundle bundle, System.Type fragmentType, MvvmCross.Droid.Shared.Attributes.MvxFragmentAttribute fragmentAttribute)
        {
            try
            {
                return base.Show(request, bundle, fragmentType, fragmentAttribute);
            }
            catch (System.Exception)
            {
                // user has navigated back before this new view could be shown
                return false;
            }
        }
    }
}
