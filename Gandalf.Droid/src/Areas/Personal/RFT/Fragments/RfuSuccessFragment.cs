/*
 * Declares the success fragment for the resume and launch flows; it adds nothing to RosFragment,
 * so its view and behaviour come entirely from that base.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.WeakSubscription;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.RFU;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
	[MvxFragment(typeof(RfuResumeViewModel),
		Resource.Id.content_frame,
		true)]
	[MvxFragment(typeof(RfuLaunchViewModel),
		 Resource.Id.content_frame,
		 true)]
	[Register("gandalf.droid.areas.personal.rfu.fragments.RfuSuccessFragment")]
	public class RfuSuccessFragment : RosFragment<RfuSuccessViewModel>
	{
	}
}
