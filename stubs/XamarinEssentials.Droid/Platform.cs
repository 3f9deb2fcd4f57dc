// Stand-in for Xamarin.Essentials, Android part (served 1.8.1 throws on this platform): start-up and permission results.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Init follows the application's activities and answers Permissions from the Android
    /// permissions each one needs: granted when the app holds them all; a request asks for them on
    /// the activity on top, and is answered when that activity hands its results to
    /// OnRequestPermissionsResult.
    /// </summary>
    public static class Platform
    {
        private const int RequestCode = 0x2000;

        private static readonly Dictionary<Type, string[]> Required = new Dictionary<Type, string[]>
        {
            [typeof(Permissions.Camera)] = new[] { Manifest.Permission.Camera },
            [typeof(Permissions.Microphone)] = new[] { Manifest.Permission.RecordAudio },
            [typeof(Permissions.LocationWhenInUse)] = new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation },
            [typeof(Permissions.LocationAlways)] = Build.VERSION.SdkInt >= BuildVersionCodes.Q
                ? new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessBackgroundLocation }
                : new[] { Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessFineLocation },
            [typeof(Permissions.Phone)] = new[] { Manifest.Permission.AnswerPhoneCalls },
        };

        private static readonly List<(string[] Permissions, TaskCompletionSource<PermissionStatus> Answer)> Pending = new List<(string[], TaskCompletionSource<PermissionStatus>)>();
        private static Activity _activity;

        public static void Init(Application application)
        {
            application.RegisterActivityLifecycleCallbacks(new ActivityTracker());
            Permissions.Check = type => Status(Required[type]);
            // There is no manifest check: an undeclared permission is requested like any other and
            // comes back denied, whereas the library's request throws a PermissionException for a
            // permission missing from the manifest.
            Permissions.Request = type =>
            {
                var permissions = Required[type];
                var activity = _activity;
                if (Status(permissions) == PermissionStatus.Granted || activity == null)
                {
                    return Task.FromResult(Status(permissions));
                }

                var answer = new TaskCompletionSource<PermissionStatus>(TaskCreationOptions.RunContinuationsAsynchronously);
                lock (Pending)
                {
                    Pending.Add((permissions, answer));
                }

                activity.RunOnUiThread(() => activity.RequestPermissions(permissions, RequestCode));
                return answer.Task;
            };
        }

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode != RequestCode)
            {
                return;
            }

            lock (Pending)
            {
                // Answers are matched by permission list under one fixed code, so one result
                // answers every waiting request for the same list, taking each status from the
                // app's current grants rather than grantResults; the library gives each request
                // its own code.
                foreach (var request in Pending.Where(r => r.Permissions.SequenceEqual(permissions)).ToList())
                {
                    Pending.Remove(request);
                    request.Answer.SetResult(Status(request.Permissions));
                }
            }
        }

        private static PermissionStatus Status(string[] permissions) =>
            permissions.All(p => Application.Context.CheckSelfPermission(p) == Permission.Granted) ? PermissionStatus.Granted : PermissionStatus.Denied;

        private class ActivityTracker : Java.Lang.Object, Application.IActivityLifecycleCallbacks
        {
            public void OnActivityCreated(Activity activity, Bundle savedInstanceState) => _activity = activity;

            public void OnActivityStarted(Activity activity)
            {
            }

            public void OnActivityResumed(Activity activity) => _activity = activity;

            public void OnActivityPaused(Activity activity)
            {
            }

            public void OnActivityStopped(Activity activity)
            {
            }

            public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
            {
            }

            public void OnActivityDestroyed(Activity activity)
            {
                if (_activity == activity)
                {
                    _activity = null;
                }
            }
        }
    }
}
