/*
 * Shows a nudging list screen that MvvmCross hosts in the main frame, with a back-stack entry.
 * OnCreateView inflates the layout and binds the header, the menu groups and item clicks to the
 * view model. OnViewModelSet builds the menu as soon as the view model is assigned.
 */
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls.MenuList;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Nudging;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platform.Core;

using static Android.Views.View;

namespace Gandalf.Droid.Areas.Personal.Nudging
{
    /// <summary>
    /// Nudging item list fragment.
    /// </summary>
    [MvxFragment(typeof(MainViewModel), Resource.Id.main_host_frame, addToBackStack: true)]
    [Android.Runtime.Register("gandalf.droid.areas.personal.nudging.NudgeItemsFragment")]
    public class NudgeItemsFragment : BaseSlideInOutFragment<NudgingArchiveViewModel>
    {
        #region Lifecycle
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The theme is set before inflation so that the views inflated below take on the menu
            // theme.
            Activity.SetTheme(Resource.Style.DefaultMenuTheme);

            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflates with a null parent, so the layout is not attached here; the returned root
            // is handed back to the fragment host.
            var root = this.BindingInflate(Resource.Layout.fragment_nudge_items, null) as ViewGroup;

            var list = root.FindViewById<MenuListLayout>(Resource.Id.fragment_nudge_items_list);
            var header = root.FindViewById<Shared.ViewControls.HeaderControl>(Resource.Id.fragment_nudge_items_header);


            // Configure the bindings
            var set = this.CreateBindingSet<NudgeItemsFragment, NudgingArchiveViewModel>();
            set.Bind(header).To(vm => vm.HeaderControl);
            set.Bind(list).For(v => v.ItemsSource).To(vm => vm.Menu.Groups);
            set.Bind(list).For(v => v.ItemClick).To(vm => vm.OnItemClickedCommand);

            set.Apply();

            return root;
        }

        public override void OnViewModelSet()
        {
            base.OnViewModelSet();
            // Runs after base.OnViewModelSet, so ViewModel is assigned before InitMenu fills the
            // Menu.Groups that the list binds to.
            ViewModel.InitMenu();
        }

        #endregion
    }
}
