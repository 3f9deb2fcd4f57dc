/*
 * An empty fragment for NudgingRestartIntroViewModel. Its MvxFragment attribute shows it in
 * content_frame of the activity whose view model is NudgingRestartViewModel, and adds it to the
 * back stack.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Nudging;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.Nudging
{
    [MvxFragment(typeof(NudgingRestartViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.personal.nudging.NudgingRestartIntroFragment")]
    [global::Android.Runtime.Preserve(AllMembers = true)]
    public class NudgingRestartIntroFragment : RosFragment<NudgingRestartIntroViewModel>
    {
    }
}
