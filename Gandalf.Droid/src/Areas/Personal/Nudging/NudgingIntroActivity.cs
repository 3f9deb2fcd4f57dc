/*
 * Hosts the nudging intro as a portrait, single-top activity. It adds no code, so all its behavior
 * comes from RosActivity with NudgingIntroViewModel.
 */
using Android.App;
using Android.Content.PM;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.Nudging;

namespace Gandalf.Droid.Areas.Personal.Nudging
{
    [Activity(LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class NudgingIntroActivity : RosActivity<NudgingIntroViewModel>
    {
    }
}
