/*
 * Shows help items as swipeable pages. OnCreate inflates the help layout, finds the pager, header,
 * footer and background views, binds them to HelpViewPagerViewModel, then sizes the pager's
 * offscreen cache and attaches a page transformer. The item list, the selected page and the
 * page-change command all sit on the view model's Group, so swiping and Group.CurrentPage stay
 * linked through bindings. OnPause sets the exit animation.
 */
using System;
using System.Linq;
using Android.Support.V4.View;
using Android.Content.PM;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ViewModels.Help;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.ExtensionMethods;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewPagerTransformers;
using Gandalf.Droid.Shared.TalriVia.ViewPager;
using Android.App;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    [global::Android.Runtime.Preserve(AllMembers = true)]
    [Activity(LaunchMode = LaunchMode.SingleTop, MainLauncher = false, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize, Theme = ("@style/DarkTheme"))]
    public class HelpViewPagerActivity : GNBaseActivity<HelpViewPagerViewModel>
    {
        /// <summary>
        /// Reports the light color style to the base activity.
        /// </summary>
        protected override ColorStyles ColorStyle
        {
            get
            {
                return ColorStyles.light;
            }
        }

        BindableViewPager mViewPager;
        FadeScaleTransformer mCardShadowTransformer;
        FooterControl footerControl;
        HeaderControl headerControl;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            
            SetContentView(Resource.Layout.HelpFragmentView);
            mViewPager = (BindableViewPager)FindViewById(Resource.Id.pager);
            headerControl = (HeaderControl)FindViewById(Resource.Id.header_control);
            var backgroundControl = FindViewById<GNBackground>(Resource.Id.pageBackground);
            footerControl = (FooterControl)FindViewById(Resource.Id.footer_control);
            mCardShadowTransformer = new FadeScaleTransformer(this);

            var set = this.CreateBindingSet<HelpViewPagerActivity, HelpViewPagerViewModel>();
            set.Bind(mViewPager).For(t => t.ItemsSource).To(vm => vm.Group.HelpItems);
            set.Bind(headerControl).To(vm => vm.HeaderVM);
            set.Bind(footerControl).To(vm => vm.Group.FooterViewModel);
            set.Bind(backgroundControl).To(vm => vm.Background);
            // Swiping to a page runs Group.EvaluateCurrentPageCommand, and SelectedIndex follows
            // Group.CurrentPage.
            set.Bind(mViewPager).For(t => t.ItemPageSelected).To(vm => vm.Group.EvaluateCurrentPageCommand);
            set.Bind (mViewPager).For (t => t.SelectedIndex).To (vm => vm.Group.CurrentPage);

            set.Apply();
            // This must come after Apply, because only then does ItemsSource hold the bound help
            // items. Keeping as many offscreen pages as there are items keeps every page alive, so
            // swiping back and forth never rebuilds a page.
            mViewPager.OffscreenPageLimit = mViewPager.ItemsSource.Count();
            mViewPager.SetPageTransformer(false, mCardShadowTransformer);
        }

        protected override void OnPause()
        {
            // This is called before base.OnPause so the activity leaves with the left_to_center
            // and center_to_right animations instead of the default ones.
            base.OverridePendingTransition(Resource.Animation.left_to_center, Resource.Animation.center_to_right);
            base.OnPause();
        }
    }
}
