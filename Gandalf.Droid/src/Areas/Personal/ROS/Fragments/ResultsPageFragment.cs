/*
 * Hosts the results page in RosContentFrame with a back-stack entry and overrides nothing, so all
 * behaviour comes from the base fragment.
 */
using Android.Runtime;
using Gandalf.Droid.Shared.Base;
using Gandalf.ROS.RSR;
using Gandalf.ViewModels.Droid;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.ROS.Fragments
{
    [Register("ResultsPageFragment")]
    [MvxFragmentAttribute(typeof(DroidActivityViewModel), Resource.Id.RosContentFrame, true)]
    public class ResultsPageFragment : RosFragment<ResultsPageViewModel>
    {

    }
}
