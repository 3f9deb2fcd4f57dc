/*
 * Starts Android activities from the application context for settings screens and named actions.
 * Each call returns a completed task whose value tells whether any activity could handle the
 * intent.
 */
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Gandalf.Managers.OpenUrlManager;
using Android.Net;
using Android.Bluetooth;

using Environment = System.Environment;

namespace Gandalf.Droid.Platform.OpenUrl
{
    public class DroidOpenUrlService : IDroidOpenUrlService, IOpenUrlService
    {
        public Task<bool> OpenSettingsUrl()
        {
            var intent = new Intent();
            // Starting an activity from the application context, outside an activity, requires
            // NewTask.
            intent.AddFlags(ActivityFlags.NewTask);
            intent.SetAction("android.settings.APPLICATION_DETAILS_SETTINGS");

            var uri = Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName);
            intent.SetData(uri);

            return Task.FromResult(OpenIntent(intent));
        }

        public Task<bool> OpenUrl(string url)
        {
            var intent = new Intent();
            intent.AddFlags(ActivityFlags.NewTask);
            // The argument becomes the intent's action, not its data, so callers pass action names
            // such as the Bluetooth settings one below.
            intent.SetAction(url);

            return Task.FromResult(OpenIntent(intent));
        }

        public Task<bool> OpenBluetoothSettings()
        {
            return OpenUrl("android.settings.BLUETOOTH_SETTINGS");
        }

        protected bool OpenIntent(Intent intent)
        {
            // Checking first avoids the exception StartActivity throws when nothing can handle the
            // intent; the method returns false instead.
            if (intent.ResolveActivity(Application.Context.PackageManager) == null)
            {
                return false;
            }

            Android.App.Application.Context.StartActivity(intent);

            return true;
        }
    }
}
