/*
 * Fragments for the More area, all hosted in the More frame of the main screen. MoreFragment binds
 * a header and a menu list, asks its view model to build the menu once that view model is set, and
 * disposes the view model when the fragment is destroyed. SupportFragment and AboutFragment show
 * page-element lists like the legal pages, loading data after their view model is set.
 * AboutFragment also counts rapid taps on its header to open cloud settings.
 */
using System;
using System.Collections.Generic;

using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Droid.Views;
using MvvmCross.Platform.WeakSubscription;

using Gandalf.ViewModels;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls.MenuList;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Classes;
using Gandalf.ViewModels.More;
using Gandalf.ViewModels.Terms;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Areas.Personal.ROS;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;

namespace Gandalf.Droid.Areas.More
{
    [Register("gandalf.droid.areas.more.MoreFragment")]
    [MvxFragment(typeof(MainViewModel), Resource.Id.page_control_more_frame_id, true)]
    public class MoreFragment : BaseSlideInOutFragment<MoreViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.LayoutMoreFragment, null);
            var menuListLayout = view.FindViewById<MenuListLayout>(Resource.Id.menu_list_layout);
            var headerControl = view.FindViewById<HeaderControl>(Resource.Id.header_control);

            // BIND VIEWS
            var set = this.CreateBindingSet<MoreFragment, MoreViewModel>();
            set.Bind(headerControl).To(vm => vm.Header);
            // The menu list layout takes its entries from the view model's Menu, which InitMenu
            // fills.
            set.Bind(menuListLayout).To(vm => vm.Menu);
            set.Apply();
            return view;
        }

        public override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // When the base call leaves no view model, menu setup is skipped.
            if (ViewModel == null)
                return;
            ViewModel.InitMenu();
        }

        /// <summary>
        /// The cache tag is the view model type's full name, so every instance of this fragment
        /// shares one tag.
        /// </summary>
        public override string UniqueImmutableCacheTag => typeof(MoreViewModel).FullName;

        public override void OnDestroy()
        {
            // The view model is disposed before the base teardown, and the null check covers a
            // fragment that never received one.
            ViewModel?.Dispose();
            base.OnDestroy();
        }
    }

    [MvxFragment(typeof(MainViewModel), Resource.Id.page_control_more_frame_id, true)]
    [Register("gandalf.droid.areas.more.SupportFragment")]
    public class SupportFragment : BaseSlideInOutFragment<SupportViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.SetTheme(Resource.Style.Splash);
            base.OnCreateView(inflater, container, savedInstanceState);

            // Same page construction as the legal fragments: the Splash theme, the common layout,
            // a bound header, and a divider/HTML list with no separators.
            var view = this.BindingInflate(Resource.Layout.LayoutCommonPageFragment, null);
            var header = view.FindViewById<HeaderControl>(Resource.Id.header_control);
            var messages = view.FindViewById<MvxListView>(Resource.Id.messages);

            // BIND VIEWS
            var set = this.CreateBindingSet<SupportFragment, SupportViewModel>();
            set.Bind(header).To(vm => vm.Header);
            set.Apply();

            // ADAPTER
            messages.Adapter = ROSListAdapter.Create(Context, (IMvxAndroidBindingContext)BindingContext, new Dictionary<Type, Type>
            {
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) }

            });
            messages.ItemsSource = ViewModel.PageElements;
            messages.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            messages.CacheColorHint = SharedThemeManager.LightTheme.Background.ToDroidColor();
            messages.DividerHeight = 0;
            messages.Divider = null;
            return view;
        }

        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Loading is awaited inside async void, so the framework does not wait for it.
            await ViewModel.LoadDataAsync();
        }
    }

    [MvxFragment(typeof(MainViewModel), Resource.Id.page_control_more_frame_id, true)]
    [Register("gandalf.droid.areas.more.AboutFragment")]
    public class AboutFragment : BaseSlideInOutFragment<AboutViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.SetTheme(Resource.Style.Splash);
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.LayoutCommonPageFragment, null);
            var header = view.FindViewById<HeaderControl>(Resource.Id.header_control);
            var messages = view.FindViewById<MvxListView>(Resource.Id.messages);

            // BIND VIEWS
            var set = this.CreateBindingSet<AboutFragment, AboutViewModel>();
            set.Bind(header).To(vm => vm.Header);
            set.Apply();

            // The tap handler is attached to the header created in this call, so each new view
            // gets its own subscription.
            header.Click += HandleClickOnHeader;
            // ADAPTER
            messages.Adapter = ROSListAdapter.Create(Context, (IMvxAndroidBindingContext)BindingContext, new Dictionary<Type, Type>
            {
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) }

            });
            messages.ItemsSource = ViewModel.PageElements;
            messages.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            messages.CacheColorHint = SharedThemeManager.LightTheme.Background.ToDroidColor();
            messages.DividerHeight = 0;
            messages.Divider = null;
            return view;
        }

        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();

            await ViewModel.LoadDataAsync();
        }

        /// <summary>
        /// Starting from a far-past time makes the first tap always count as slow.
        /// </summary>
        DateTime lastClick = DateTime.FromFileTime(0);
        /// <summary>
        /// Tracks how many taps in a row have come within the time window of each other.
        /// </summary>
        int clickCount = 0;

        /// <summary>
        /// Each tap within 700 ms of the previous tap adds one, and a slower tap resets the count
        /// to 0. In a fast burst, tap one resets to 0 and taps two to six count 1 to 5, so the
        /// sixth tap runs the command.
        /// </summary>
        void HandleClickOnHeader(object source, EventArgs e)
        {
            var now = DateTime.Now;

            if ((now - lastClick).TotalMilliseconds < 700)
            {
                clickCount++;

                // The equality check fires once per burst, since taps after the sixth push the
                // count past 5. The command also has to report that it can execute.
                if (clickCount == 5 && ViewModel != null && ViewModel.ShowCloudSettings.CanExecute())
                {
                    ViewModel.ShowCloudSettings.Execute();
                }
            }
            else
            {
                clickCount = 0;
            }

            // The time is updated on every tap, so the 700 ms window is measured between
            // consecutive taps, not from the first tap.
            lastClick = now;
        }
    }
}
