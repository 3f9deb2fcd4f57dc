/*
 * Opens Android settings screens with intents started from the application context, and returns
 * success as an already completed Task<bool>. OpenSettingsUrl targets this app's details page
 * through a "package:" URI, while OpenUrl and OpenBluetoothSettings set only an action. All of
 * them go through OpenIntent, which starts an activity only when one resolves.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Net;
using Gandalf.Managers.OpenUrlManager;

namespace Gandalf.Droid.Platform.OpenUrl
{
    public class DroidOpenUrlManager : IOpenUrlManager, IDroidOpenUrlManager
    {
        public Task<bool> OpenSettingsUrl()
        {
            var intent = new Intent();
            // NewTask is needed because the activity is started from the application context
            // rather than from an activity.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetAction(Android.Provider.Settings.ActionApplicationDetailsSettings);
            intent.SetData(Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
            return Task.FromResult(OpenIntent(intent));
        }

        public Task<bool> OpenUrl(string url)
        {
            var intent = new Intent();
            intent.AddFlags(ActivityFlags.NewTask);
            // The argument becomes the intent action, not its data.
            intent.SetAction(url);
            return Task.FromResult(OpenIntent(intent));
        }

        public Task<bool> OpenBluetoothSettings()
        {
            return OpenUrl(Android.Provider.Settings.ActionBluetoothSettings);
        }

        protected bool OpenIntent(Intent intent)
        {
            // With no matching activity, nothing starts; the call logs and returns false.
            if (intent.ResolveActivity(Android.App.Application.Context.PackageManager) != null)
            {
                Application.Context.StartActivity(intent);

                return true;
            }
            else
            {
                System.Diagnostics.Debug.WriteLine($"Settings: Could not find resolver for action {intent.Action}.");

                return false;
            }
        }
    }
}
