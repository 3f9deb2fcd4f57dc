/*
 * Registers the success screen as a fragment for RftSuccessViewModel in the frame content
 * container, relying entirely on RosFragment for its behavior.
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
    [Register("RftSuccessFragment")]
    public class RftSuccessFragment : RosFragment<RftSuccessViewModel>
    {
  
    }
}
