/*
 * An empty fragment for NudgingIntroTipsViewModel. Its MvxFragment attributes place it in
 * content_frame, added to the back stack, when the hosting activity's view model is
 * NudgingIntroViewModel or NudgingRestartViewModel.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Nudging;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.Nudging
{
    [MvxFragment(typeof(NudgingIntroViewModel), Resource.Id.content_frame, true)]
    [MvxFragment(typeof(NudgingRestartViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.personal.nudging.NudgingIntroTipsFragment")]
    [global::Android.Runtime.Preserve(AllMembers = true)]
    public class NudgingIntroTipsFragment : RosFragment<NudgingIntroTipsViewModel>
    {
    }
}
