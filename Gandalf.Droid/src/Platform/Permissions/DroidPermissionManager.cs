/*
 * Checks and requests Android location permissions for an activity and opens the system location
 * settings. The constructor fixes the permissions to use from the running API level.
 * LocationPermissionIsGranted, RequestLocationPermissions and UpdatePermissionParameters all use
 * that same array. LocationPermissionRequestIsDisabled changes only when
 * UpdatePermissionParameters runs with an Activity, and it reads false until then.
 */
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Gandalf.Classes;
using Android.Graphics;
using Android.Widget;
using Gandalf.Helpers;
using Gandalf.Droid.Platform.VoIP;
using Gandalf.Managers.VoipManager;
using Model.Managers;
using static Android.Provider.Settings;
using Android.Provider;
using Android.Net;
using Gandalf.CommonPermissions;
using Xamarin.Essentials;

namespace Gandalf.Droid.Platform.Permissions
{
    public class DroidPermissionManager : IPermissionManager
    {
        private readonly Context _context;
        private readonly string[] locationPermission;

        public DroidPermissionManager(Context context)
        {
            _context = context;

            // Background location is added only when the SDK equals Q exactly. At any other level,
            // above or below, only fine and coarse location are used.
            if (Build.VERSION.SdkInt == BuildVersionCodes.Q)
            {
                locationPermission = new[] {
                    Manifest.Permission.AccessFineLocation,
                    Manifest.Permission.AccessCoarseLocation,
                    Manifest.Permission.AccessBackgroundLocation
                };
            }
            else
            {
                locationPermission = new[] {
                    Manifest.Permission.AccessFineLocation,
                    Manifest.Permission.AccessCoarseLocation
                };
            }


        }

        public bool LocationPermissionIsGranted
        {
            get
            {
                // True if any one listed permission is granted, so coarse location alone counts as
                // granted.
                return locationPermission.Any(p => ContextCompat.CheckSelfPermission(_context, p) == Android.Content.PM.Permission.Granted);
            }
        }

        public bool LocationPermissionRequestIsDisabled { get; private set; }

        public void RequestLocationPermissions(object activity)
        {
            if (activity is Activity act)
            {
                // The request code 1 comes back in the activity's permission result callback.
                // Arguments that are not an Activity are ignored without error.
                ActivityCompat.RequestPermissions(act, locationPermission, 1);
            }
        }

        public void UpdatePermissionParameters(object activity)
        {
            if (activity is Activity act)
            {
                // Counts as disabled when nothing is granted and Android offers no rationale for
                // at least one permission. That is the state after the user chose not to be asked
                // again, and also before any request has been made.
                this.LocationPermissionRequestIsDisabled = !LocationPermissionIsGranted &&
                                                       locationPermission.Any(p => !ActivityCompat.ShouldShowRequestPermissionRationale(act, p));

            }
        }

        public void RequestLocationTurnOn()
        {
            _context.StartActivity(new Intent(Android.Provider.Settings.ActionLocationSourceSettings));
        }
    }
}
