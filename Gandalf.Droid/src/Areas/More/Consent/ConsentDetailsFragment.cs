/*
 * Shows a consent page. The fragment inflates the shared page layout, binds the header and lists
 * the view model's page elements, then starts loading the data once the view model is set.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Areas.Personal.ROS;
using Gandalf.Droid.Areas.Personal.ROS.CellViews;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Consent.ViewModels;

namespace Gandalf.Droid.Areas.More.Consent
{
    /// <summary>
    /// The consent's declaration or one of its items, opened from the consent overview: the
    /// header over the page's text (or the message that the cloud could not be reached).
    /// </summary>
    [MvxFragment(typeof(MainViewModel), Resource.Id.contentFrame, true)]
    [Register("gandalf.droid.areas.more.consent.ConsentDetailsFragment")]
    public class ConsentDetailsFragment : BaseSlideInOutFragment<ConsentDetailsViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Set before inflating, so the inflated views take this theme.
            Activity.SetTheme(Resource.Style.GandalfTheme);
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated with binding support and no parent; this view is what the fragment returns.
            var view = this.BindingInflate(Resource.Layout.LayoutCommonPageFragment, null);
            var header = view.FindViewById<HeaderControl>(Resource.Id.header_control);
            var messages = view.FindViewById<MvxListView>(Resource.Id.messages);
            // Maps each element's view-model type to the control that draws it: messages as
            // MessageControl, HTML messages as HtmlMessageControl.
            messages.Adapter = ROSListAdapter.Create(Context, (IMvxAndroidBindingContext)BindingContext, new Dictionary<Type, Type>
            {
                { typeof(MessagePageElementViewModel), typeof(MessageControl) },
                { typeof(HtmlMessagePageElementViewModel), typeof(HtmlMessageControl) }
            });
            // Removing the dividers makes the elements read as one continuous text.
            messages.DividerHeight = 0;
            messages.Divider = null;

            var set = this.CreateBindingSet<ConsentDetailsFragment, ConsentDetailsViewModel>();
            set.Bind(header).To(vm => vm.Header);
            set.Bind(messages).For(v => v.ItemsSource).To(vm => vm.PageElements);
            set.Apply();
            return view;
        }

        /// <summary>
        /// Loading begins only once a view model exists; the list fills through the PageElements
        /// binding.
        /// </summary>
        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            await ViewModel.LoadDataAsync();
        }
    }
}
