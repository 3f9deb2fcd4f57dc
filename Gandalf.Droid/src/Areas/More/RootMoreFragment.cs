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
        /// The integer arguments are compiled resource ids and change whenever resources are
        /// regenerated.
        /// </summary>
        public RootMoreFragment() : base(2131427439,
                                         2131231225,
                                         typeof(MoreFragment))
        {
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            (Activity as MainActivity).UpdateBottomPadding(view);
        }
    }
}
