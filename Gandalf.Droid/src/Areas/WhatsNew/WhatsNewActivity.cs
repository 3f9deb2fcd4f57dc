/*
 * A portrait, single-top activity that pages through "what's new" items in a bindable view pager,
 * with a header, footer and background. All of these are bound to WhatsNewViewPagerViewModel and
 * its WhatsNewItems. When the user turns a page, the pager reports it through
 * EvaluateCurrentPageCommand, and the view model moves the pager back through CurrentPage.
 * Pressing back runs the base handling and then CloseViewCommand.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.View;
using android = Android;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.TalriVia.ViewPager;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewPagerTransformers;
using Gandalf.ViewModels.WhatsNew;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.ExtensionMethods;
using static Android.Support.V4.View.ViewPager;

namespace Gandalf.Droid.Areas.WhatsNew
{
    [Activity(LaunchMode = android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = android.Content.PM.ScreenOrientation.Portrait)]
    public class WhatsNewActivity : GNBaseActivity<WhatsNewViewPagerViewModel>
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_whatsnew);

            var bildingViewPager = FindViewById<BindableViewPager>(Resource.Id.bildingViewPager);

            var headerView = FindViewById<HeaderControl>(Resource.Id.header);
            var footerView = FindViewById<FooterControl>(Resource.Id.footer);
            var background = FindViewById<GNBackground>(Resource.Id.background);

            // This keeps as many offscreen pages alive as ItemsSource holds at this point, so the
            // pages are not rebuilt while swiping.
            bildingViewPager.OffscreenPageLimit = bildingViewPager.ItemsSource.Count();
            // false leaves the page drawing order unreversed; FadeScaleTransformer animates each
            // page as it scrolls.
            bildingViewPager.SetPageTransformer(false, new FadeScaleTransformer(this));

            // Binding setup
            var set = this.CreateBindingSet<WhatsNewActivity, WhatsNewViewPagerViewModel>();
            set.Bind(bildingViewPager).For(t => t.ItemsSource).To(vm => vm.WhatsNewItems.WhatsNewItems);
            set.Bind(bildingViewPager).For(t => t.ItemPageSelected).To(vm => vm.WhatsNewItems.EvaluateCurrentPageCommand);
            // OneWay lets CurrentPage move the pager, while the user's swipes are reported only
            // through the ItemPageSelected command above and not written back here.
            set.Bind(bildingViewPager).For(t => t.SelectedIndex).To(vm => vm.WhatsNewItems.CurrentPage).OneWay();
            set.Bind(headerView).To(vm => vm.HeaderVM);
            // set bottom navigation view model
            set.Bind(footerView).To(vm => vm.WhatsNewItems.FooterViewModel);
            set.Bind(background).To(vm => vm.Background);

            set.Apply();
        }

        protected override void OnPause()
        {
            // The pending transition is set before base.OnPause, so leaving this activity slides
            // the new screen in from the right and this one out to the left.
            OverridePendingTransition(Resource.Animation.slide_in_right, Resource.Animation.slide_out_left);
            base.OnPause();
        }

        public override void OnBackPressed()
        {
            base.OnBackPressed();
            // CloseViewCommand runs only after the base back handling has finished.
            ViewModel.CloseViewCommand.Execute();
        }

        protected override ColorStyles ColorStyle
        {
            get {
                // This selects the fixed color style for this screen.
                return ColorStyles.TerraPurpleWhite;
            }
        }
    }
}
