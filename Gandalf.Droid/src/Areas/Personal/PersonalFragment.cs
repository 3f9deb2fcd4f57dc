/*
 * Shows a page inside the MainViewModel's tab layout (womenHealthTabLayout). It inflates
 * page_personal and binds its header and menu list controls to the view model's Header and Menu.
 * It builds the menu once a view model is attached, and disposes that view model when the fragment
 * is destroyed.
 */
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.Fragments;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.MenuList;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using MvvmCross.Platform.Core;
using Gandalf.ViewModels;

namespace Gandalf.Droid.Areas.Personal
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.womenHealthTabLayout, true)]
    [Android.Runtime.Register("gandalf.droid.areas.personal.PersonalFragment")]
    public class PersonalFragment : BaseSlideInOutFragment<PersonalViewModel>
    {
        private global::Common.INetworkMonitor _networkMonitor;

        public PersonalFragment()
        {
            _networkMonitor = Mvx.GetSingleton<global::Common.INetworkMonitor>();
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Inflates with a null parent, so the layout is not attached to the container here;
            // the framework adds the returned view itself.
            var view = this.BindingInflate(Resource.Layout.page_personal, null);

            var menuList = view.FindViewById<MenuListLayout>(Resource.Id.menuListLayout);
            var header = view.FindViewById<HeaderControl>(Resource.Id.headerControl);

            var set = this.CreateBindingSet<PersonalFragment, PersonalViewModel>();

            set.Bind(header).To(vm => vm.Header);
            set.Bind(menuList).To(vm => vm.Menu);

            // No binding in the set takes effect until Apply runs, so it must come after every
            // Bind call and before the view is returned.
            set.Apply();
            return view;
        }

        public override void OnViewModelSet()
        {
            base.OnViewModelSet();

            // The framework can call this without an attached view model; returning early keeps
            // InitMenu from being called on null.
            if( ViewModel == null )
            {
                return;
            }

            ViewModel.InitMenu();
        }

        /// <summary>
        /// The tag is the view model type's full name, so every instance of this fragment reports
        /// the same tag.
        /// </summary>
        public override string UniqueImmutableCacheTag => typeof(PersonalViewModel).FullName;

        public override void OnDestroy()
        {
            this.ViewModel?.Dispose();

            base.OnDestroy();
        }
    }
}
