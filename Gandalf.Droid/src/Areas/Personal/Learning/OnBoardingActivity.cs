/*
 * Hosts a swipeable onboarding sequence. A bindable view pager takes its pages, selected index and
 * page-change command from the view model's OnBoardingItems, and a header, footer and background
 * are each bound to their own view-model parts. Views are looked up and bound once in OnCreate,
 * and the pager's offscreen limit is set after binding because it is sized from the bound pages.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Support.V4.View;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Fragments;
using Gandalf.Droid.Shared.ViewPagerTransformers;
using Gandalf.Droid.Shared.ViewControls;
using static Android.Views.View;
using Android.Support.Design.Widget;
using Android.Graphics;
using MvvmCross.Plugins.Color;
using TabLayout = Android.Support.Design.Widget.TabLayout;
using Gandalf.ViewModels.OnBoarding;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.Droid.Shared.TalriVia.ViewPager;
using MvvmCross.Binding.ExtensionMethods;

namespace Gandalf.Droid.Areas.Personal.Learning
{
    /// <summary>
    /// The activity is locked to portrait and handles orientation and screen-size changes itself,
    /// so it is not recreated and its bindings stay in place.
    /// </summary>
    [Activity(Label = "", MainLauncher = false, Theme = "@style/DarkTheme",
        ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize,
        ScreenOrientation = ScreenOrientation.Portrait,
        LaunchMode = LaunchMode.SingleTop)]
    public class OnBoardingActivity : GNBaseActivity<OnBoardingViewPagerViewModel>
    {
        BindableViewPager mViewPager;
        FadeScaleTransformer mCardShadowTransformer;
        FooterControl footerControl;
        HeaderControl headerControl;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.activity_onboarding);

            mViewPager = FindViewById<BindableViewPager>(Resource.Id.viewPager);
            headerControl = FindViewById<HeaderControl>(Resource.Id.headerControl);
            footerControl = FindViewById<FooterControl>(Resource.Id.footerControl);
            var backgroundControl = FindViewById<GNBackground>(Resource.Id.gnbackground);
            mCardShadowTransformer = new FadeScaleTransformer(this);

            var set = this.CreateBindingSet<OnBoardingActivity, OnBoardingViewPagerViewModel>();
            set.Bind(mViewPager).For(t => t.ItemsSource).To(vm => vm.OnBoardingItems.OnBoardingItems);
            set.Bind(headerControl).To(vm => vm.HeaderVM);
            set.Bind(footerControl).To(vm => vm.OnBoardingItems.FooterViewModel);
            set.Bind(backgroundControl).To(vm => vm.Background);
            // Page changes run EvaluateCurrentPageCommand, while SelectedIndex stays tied to
            // CurrentPage through its own binding.
            set.Bind(mViewPager).For(t => t.ItemPageSelected).To(vm => vm.OnBoardingItems.EvaluateCurrentPageCommand);
            set.Bind(mViewPager).For(t => t.SelectedIndex).To(vm => vm.OnBoardingItems.CurrentPage);
            set.Apply();
            // This is read after Apply so ItemsSource already holds the bound pages. With 5 pages
            // the limit becomes 5, so every page stays created while swiping.
            mViewPager.OffscreenPageLimit = this.mViewPager.ItemsSource.Count();
            // Passing false keeps normal drawing order, and each page is run through the
            // fade-scale transformer as it scrolls.
            mViewPager.SetPageTransformer(false, mCardShadowTransformer);
        }

        protected override void OnPause()
        {
            // This is set before base.OnPause so the fade pair replaces the default transition
            // animation.
            this.OverridePendingTransition(Resource.Animation.fadein, Resource.Animation.fadeout);
            base.OnPause();
        }

        protected override ColorStyles ColorStyle => ColorStyles.Dark;
    }
}
