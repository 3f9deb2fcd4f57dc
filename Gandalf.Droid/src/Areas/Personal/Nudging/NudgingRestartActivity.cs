/*
 * A portrait, single-top activity for NudgingRestartViewModel with no code of its own.
 * NudgingRestartIntroFragment and NudgingIntroTipsFragment both name its content_frame as the
 * place where they appear.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Nudging;

namespace Gandalf.Droid.Areas.Personal.Nudging
{
    [Activity(LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class NudgingRestartActivity : RosActivity<NudgingRestartViewModel>
    {
    }
}
