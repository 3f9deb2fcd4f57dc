/*
 * Shows the consent legal screen as a slide-in fragment in the main content frame. It inflates a
 * layout holding a header and a menu list and binds both to the view model. Once the view model is
 * attached, it asks the view model to build the menu items.
 */
using System;
using System.Linq.Expressions;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Transitions;
using Android.Util;
using Android.Views;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.MenuList;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Gandalf.ViewModels;
using Gandalf.Consent.ViewModels;
using Gandalf.Terms;

namespace Gandalf.Droid.Areas.More.Consent
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.contentFrame, true)]
    [Register("gandalf.droid.areas.more.consent.ConsentLegalFragment")]
    public class ConsentLegalFragment : BaseSlideInOutFragment<ConsentLegalViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            Activity.SetTheme(Resource.Style.GandalfTheme);
            base.OnCreateView(inflater, container, savedInstanceState);
            // BindingInflate is used instead of the plain inflater so the layout takes part in
            // this fragment's binding context. The header and menu are then looked up inside the
            // returned view.
            var view = this.BindingInflate(Resource.Layout.ViewConsentLegal, null);
            var menu = view.FindViewById<MenuListLayout>(Resource.Id.menuList);
            var set = this.CreateBindingSet<ConsentLegalFragment, ConsentLegalViewModel>();
            var header = view.FindViewById<HeaderControl>(Resource.Id.header);

            set.Bind(header).To(vm => vm.Header);
            set.Bind(menu).To(vm => vm.Menu);
            // Taps on menu items go to the MenuItemClick command exposed by the bound Menu object,
            // not to a command on the view model itself.
            set.Bind(menu).For(t => t.ItemClick).To(vm => vm.Menu.MenuItemClick);

            // Nothing is bound until Apply runs, so every Bind call above must come before it.
            set.Apply();
            return view;
        }

        public override async void OnViewModelSet()
        {
            base.OnViewModelSet();
            // The menu is built only here, after a view model exists. OnCreateView merely binds
            // whatever Menu currently holds.
            await ViewModel.InitMenu();
        }
    }
}
