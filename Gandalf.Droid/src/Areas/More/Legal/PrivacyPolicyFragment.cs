/*
 * Two slide-in pages, hosted in the More frame of the main screen, each showing its view model's
 * page elements under a bound header. Each fragment switches the activity theme, inflates the
 * shared common-page layout, and binds the header through a binding set. It then gives the list an
 * adapter that maps divider and HTML-message element view models to their cell views. Once the
 * view model is set, the fragment starts loading data without waiting for it to finish. The two
 * classes differ only in their view model type.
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
using MvvmCross.Droid.Views;

using Gandalf.Classes;
using Gandalf.Droid.Areas.Personal.ROS;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.ViewModels.More;
using Context = Android.Content.Context;

namespace Gandalf.Droid.Areas.More.Legal
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.page_control_more_frame_id, true)]
    [Register("gandalf.droid.areas.more.legal.PrivacyPolicyFragment")]
    public class PrivacyPolicyFragment : BaseSlideInOutFragment<PrivacyPolicyViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The Splash style is applied before the base call and the inflation, so the views
            // created below are built under it.
            Activity.SetTheme(Resource.Style.Splash);
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.LayoutCommonPageFragment, null);
            var header = view.FindViewById<HeaderControl>(Resource.Id.header_control);
            var messages = view.FindViewById<MvxListView>(Resource.Id.messages);

            // BIND VIEWS
            var set = this.CreateBindingSet<PrivacyPolicyFragment, PrivacyPolicyViewModel>();
            set.Bind(header).To(vm => vm.Header);
            set.Apply();

            // ADAPTER
            messages.Adapter = ROSListAdapter.Create(Context, (IMvxAndroidBindingContext)BindingContext, new Dictionary<Type, Type>
            {
                { typeof(DividerPageElementViewModel), typeof(DividerView) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) }

            });
            // The list's ItemsSource is the PageElements collection itself, assigned directly
            // rather than through the binding set. The adapter must be set first so each element
            // type has a cell view.
            messages.ItemsSource = ViewModel.PageElements;
            messages.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());

            // The cache colour hint matches the list background, so scrolling edges blend into the
            // page colour.
            messages.CacheColorHint = SharedThemeManager.LightTheme.Background.ToDroidColor();
            // Zero divider height and a null divider remove the list's own separators, so
            // separation comes only from divider elements in PageElements.
            messages.DividerHeight = 0;
            messages.Divider = null;
            return view;
        }

        /// <summary>
        /// Because this is async void, the method returns to the framework before LoadDataAsync
        /// finishes. The base call comes first, and the page fills in when loading completes.
        /// </summary>
        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();

            await ViewModel.LoadDataAsync();
        }
    }

    [MvxFragment(typeof(MainViewModel), Resource.Id.page_control_more_frame_id, true)]
    [Register("gandalf.droid.areas.more.legal.ManufacturerFragment")]
    public class ManufacturerFragment : BaseSlideInOutFragment<ManufacturerViewModel>
    {
        /// <summary>
        /// Builds the page the same way as PrivacyPolicyFragment, but for ManufacturerViewModel.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.SetTheme(Resource.Style.Splash);
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = this.BindingInflate(Resource.Layout.LayoutCommonPageFragment, null);
            var header = view.FindViewById<HeaderControl>(Resource.Id.header_control);
            var messages = view.FindViewById<MvxListView>(Resource.Id.messages);

            // BIND VIEWS
            var set = this.CreateBindingSet<ManufacturerFragment, ManufacturerViewModel>();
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

            await ViewModel.LoadDataAsync();
        }
    }
}
