/*
 * Fragment placed in main_content under MainViewModel that builds HomeLayout in code, gives it the
 * host activity's bottom menu and its HomeViewModel, and disposes that view model when destroyed.
 */
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using Gandalf.ViewModels;

namespace Gandalf.Droid.Areas.Home
{
    [MvxFragment(typeof(MainViewModel), Resource.Id.main_content, true)]
    [Register("gandalf.droid.areas.home.HomeFragment")]
    public class HomeFragment : MvxFragment<HomeViewModel>
    {
        private MainActivity mainActivity;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The host activity is expected to be a MainActivity, since its BottomMenu is read
            // next.
            mainActivity = Activity as MainActivity;
            return new HomeLayout(Context, mainActivity.BottomMenu)
            {
                DataContext = ViewModel
            };
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Dispose is skipped when no view model was set.
            ViewModel?.Dispose();
        }
    }
}
