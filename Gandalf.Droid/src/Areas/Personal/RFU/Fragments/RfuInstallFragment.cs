/*
 * Shows the install view model inside frameRfuLayout under either the resume or the launch host. A
 * ListView root gets the custom scroll bar when the view is created. Once the view exists, the
 * screen is kept awake while it is shown.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Personal.RFU.CellViews;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.RFU;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;

namespace Gandalf.Droid.Areas.Personal.RFU.Fragments
{
    [MvxFragment(typeof(RfuResumeViewModel), Resource.Id.frameRfuLayout, true)]
    [MvxFragment(typeof(RfuLaunchViewModel), Resource.Id.frameRfuLayout, true)]
    [Register("gandalf.droid.areas.personal.rfu.fragments.RfuInstallFragment")]
    public class RfuInstallFragment : RosFragment<RfuInstallViewModel>
    {
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {

            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // The scroll bar is applied only when the base view is a ListView; any other view
            // passes through untouched.
            if (view is ListView)
            {
                ((ListView)view).SetROSScrollBar();
            }
            return view;
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // A null view is skipped, so no KeepScreenOn flag is set.
            if (view == null)
                return;

            // Android keeps the display on for as long as this view is visible in a window. Once
            // the view leaves, the normal screen timeout applies again.
            view.KeepScreenOn = true;
        }
    }
}
