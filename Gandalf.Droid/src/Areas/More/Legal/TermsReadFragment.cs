/*
 * Shows the terms reading screen. It inflates a layout with a header, binds the header to the view
 * model, and appends a list view with a floating action button that takes the view model directly
 * as its data context. The terms data is loaded once the view model is attached.
 */
using System;
using System.Linq.Expressions;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Transitions;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Terms;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using Gandalf.Consent.ViewModels;
using Gandalf.Terms;

namespace Gandalf.Droid.Areas.More.Legal
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.contentFrame, true)]
    [Register("gandalf.droid.areas.more.legal.TermsReadFragment")]
    public class TermsReadFragment : BaseSlideInOutFragment<TermsReadViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.SetTheme(Resource.Style.GandalfTheme);
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.ViewTermsRead, null);
            var set = this.CreateBindingSet<TermsReadFragment, TermsReadViewModel>();
            var header = view.FindViewById<HeaderControl>(Resource.Id.header);

            set.Bind(header).To(vm => vm.Header);

            // The list is built in code and gets ViewModel as its DataContext directly rather than
            // through the binding set. It is added only when the inflated root is a LinearLayout;
            // any other root leaves it out, while the header binding still applies.
            var termsList = new ListViewWithFab(this.Context);

            termsList.DataContext = ViewModel;

            (view as LinearLayout)?.AddView(termsList);

            set.Apply();
            return view;
        }

        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            // This fills the view model that the list was given as its data context, so loaded
            // terms reach the list without another binding step.
            await ViewModel.LoadDataAsync();
        }

    }
}
