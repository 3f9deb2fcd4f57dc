/*
 * Hosts the installation screen in the frame content container and keeps the device screen on
 * while that screen's view is shown.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.InstallRfx;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    [MvxFragment(typeof(DroidActivityViewModel), Resource.Id.frameContentId, true)]
    [Register("InstallationFragment")]
    public class InstallationFragment : RosFragment<InstallationViewModel>
    {
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // A fragment that created no view reaches this point with null, so there is nothing to
            // flag.
            if (view==null)
            {
                return;
            }
            // The flag holds only while this view is attached and visible, so leaving the screen
            // lets the display sleep again.
            view.KeepScreenOn = true;
        }
    }
}
