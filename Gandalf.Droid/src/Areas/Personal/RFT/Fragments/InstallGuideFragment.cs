/*
 * Shows the install guide screen in the activity's frame content container by inflating
 * install_guide_view with MvvmCross bindings and giving it the light theme background.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.TalriVia;
using Gandalf.ROS.InstallRfx;
using Gandalf.ViewModels.Droid;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using Common;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    [MvxFragment(typeof(DroidActivityViewModel), Resource.Id.frameContentId, true)]
    [Register("InstallGuideFragment")]
    public class InstallGuideFragment : RosFragment<InstallGuideViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Whatever view the base returns is dropped, because the bound layout below becomes
            // the fragment's view.
            base.OnCreateView(inflater, container, savedInstanceState);
            // False keeps the container from attaching the view, and the fragment manager adds the
            // returned view itself.
            var rootView = this.BindingInflate(Resource.Layout.install_guide_view, container, false);
            rootView.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            return rootView;
        }
    }
}
