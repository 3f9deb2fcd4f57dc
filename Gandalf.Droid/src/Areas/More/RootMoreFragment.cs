/*
 * Hosts the More area in a deep-navigating pager page whose frame starts with the More menu, then
 * has the main activity adjust the view's bottom padding.
 */
using Android.Locations;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.Fragments;

namespace Gandalf.Droid.Areas.More
{
    [Register("gandalf.droid.areas.more.RootMoreFragment")]
    public class RootMoreFragment : DeepNavigatingViewPagerFragment
    {
        /// <summary>
        /// The frame id is the same one the More-area fragments register with, so their pages open
        /// inside this host.
        /// </summary>
        public RootMoreFragment() : base(Resource.Layout.more_layout,
                                         Resource.Id.page_control_more_frame_id,
                                         typeof(MoreFragment))
        {
        }

        /// <summary>
        /// The activity cast assumes MainActivity as host.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            (Activity as MainActivity).UpdateBottomPadding(view);
        }
    }
}
