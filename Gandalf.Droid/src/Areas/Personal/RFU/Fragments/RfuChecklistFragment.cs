/*
 * Shows the checklist view model inside frameRfuLayout when either the resume or the launch host
 * view model is active. The view built by the base fragment is used as is. Only when it is a
 * ListView is the custom scroll bar applied.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.RFU;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.Personal.RFU.Fragments
{
    [MvxFragment(typeof(RfuResumeViewModel), Resource.Id.frameRfuLayout, true)]
    [MvxFragment(typeof(RfuLaunchViewModel), Resource.Id.frameRfuLayout, true)]
    [Register("gandalf.droid.areas.personal.rfu.fragments.RfuChecklistFragment")]
    public class RfuChecklistFragment : RosFragment<RfuChecklistViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // The type check guards the cast, so a base view of any other type is returned
            // unchanged.
            if (view is ListView)
            {
                ((ListView)view).SetROSScrollBar();
            }
            return view;
        }
    }
}
