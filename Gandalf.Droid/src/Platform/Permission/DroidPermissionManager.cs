/*
 * Checks and requests the fine and coarse location permissions for an activity. It also records
 * whether the user has blocked further prompts, so callers can stop asking.
 */
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Gandalf.Classes;

namespace Gandalf.Droid.Platform.Permission
{
    public class DroidPermissionManager : IPermissionManager
    {
        private readonly Context _context;
        private readonly string[] locationPermission;

        public DroidPermissionManager(Context context)
        {
            _context = context;
            locationPermission = new[]
            {
                Android.Manifest.Permission.AccessFineLocation,
                Android.Manifest.Permission.AccessCoarseLocation
            };
        }

        public bool LocationPermissionIsGranted
        {
            get
            {
                // Before Android 6.0 (API 23) permissions are granted at install time, so this
                // returns true there; on later versions both permissions must be granted.
                return Build.VERSION.SdkInt < BuildVersionCodes.M ||
                       locationPermission.All(p => ContextCompat.CheckSelfPermission(_context, p) == Android.Content.PM.Permission.Granted);
            }
        }

        public bool LocationPermissionRequestIsDisabled { get; private set; }

        public void RequestLocationPermissions(object activity)
        {
            var act = activity as Android.App.Activity;
            if (act == null)
            {
                return;
            }

            // The user's answer arrives in the activity's OnRequestPermissionsResult with request
            // code 1.
            ActivityCompat.RequestPermissions(act, locationPermission, 1);
        }

        public void UpdatePermissionParameters(object activity)
        {
            var act = activity as Android.App.Activity;
            if (act == null)
            {
                return;
            }

            // True when a permission is still denied and the system would show no rationale for
            // it. Android reports this state after "don't ask again" and also before the first
            // request, so call this only after a request has been made.
            LocationPermissionRequestIsDisabled = !LocationPermissionIsGranted &&
                                                  locationPermission.Any(
                                                      p => ContextCompat.CheckSelfPermission(_context, p) != Android.Content.PM.Permission.Granted &&
                                                           !ActivityCompat.ShouldShowRequestPermissionRationale(act, p));
        }
    }
}
