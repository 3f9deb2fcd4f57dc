// Stand-in for Mono.Android (not served): Android.App.Instrumentation, the host's hand on the app's process.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// Makes the process's application and plays the system's part for it: the activities the
    /// app starts are brought through their lives on the main thread, in one task (the one below
    /// is paused and stopped, a finished one is destroyed and the one below resumed; the
    /// activity's launch mode, NoHistory and the ClearTop/ClearTask/SingleTop flags are kept; an
    /// intent for another app's screen opens nothing).
    /// A permission request shows the system's prompt until the host answers it for the user.
    /// The host waits for the main thread with WaitForIdleSync and RunOnMainSync. Each
    /// instrumentation is a start of the app's process, with a main looper of its own that quits
    /// when the host ends the process.
    /// </summary>
    public class Instrumentation
    {
        private readonly Looper _main;
        private readonly List<Activity> _task = new List<Activity>();
        private volatile bool _finished;
        private (Activity Activity, string[] Permissions, int RequestCode)? _prompt;

        public Instrumentation()
        {
            Looper.PrepareMainLooper();
            _main = Looper.MainLooper;
        }

        /// <summary>
        /// The application of the given class, made the process's application (a process has
        /// one; a host that starts the app anew in the same process makes a new one).
        /// </summary>
        public Application NewApplication(Type applicationType, Context context = null)
        {
            var application = (Application)Activator.CreateInstance(applicationType);
            Application.Attach(application, this);
            return application;
        }

        /// <summary>
        /// Runs the application's OnCreate on the main thread, as the process starts.
        /// </summary>
        public void CallApplicationOnCreate(Application application) => RunOnMainSync(application.OnCreate);

        /// <summary>
        /// The task's activities not yet destroyed, the bottom one first.
        /// </summary>
        public IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (_task)
                {
                    return _task.ToList();
                }
            }
        }

        public Activity TopActivity => Activities.LastOrDefault();

        /// <summary>
        /// The dialogs showing, the newest last.
        /// </summary>
        public IReadOnlyList<Dialog> Dialogs => Dialog.Showing;

        /// <summary>
        /// Runs the action on the main thread and returns when it is done; what it throws is
        /// thrown here. Once the process has ended there is no main thread to run it.
        /// </summary>
        public void RunOnMainSync(Action action)
        {
            if (_main.IsCurrentThread)
            {
                action();
                return;
            }

            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                var posted = new Handler(_main).Post(() =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                if (!posted)
                {
                    throw new InvalidOperationException("the app's process has ended");
                }

                done.Wait();
            }

            error?.Throw();
        }

        /// <summary>
        /// Returns once the main thread has nothing left to do now (work posted with a delay that
        /// is not yet due does not count).
        /// </summary>
        public void WaitForIdleSync()
        {
            while (!_main.Queue.IsIdle)
            {
                RunOnMainSync(() => { });
            }
        }

        /// <summary>
        /// The back key: the newest cancelable dialog is cancelled, else the top activity hears
        /// it.
        /// </summary>
        public void SendKeyDownUpSync(Views.Keycode key)
        {
            RunOnMainSync(() =>
            {
                if (key != Views.Keycode.Back)
                {
                    return;
                }

                var dialog = Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    if (dialog.Cancelable)
                    {
                        dialog.Cancel();
                    }
                }
                else
                {
                    TopActivity?.OnBackPressed();
                }
            });
        }

        /// <summary>
        /// Ends the process as far as the host can: every activity is destroyed, the main looper
        /// quits (what the app's work posts to it from then on is dropped) and the application is
        /// no longer the process's.
        /// </summary>
        public void Finish()
        {
            _finished = true;
            RunOnMainSync(() =>
            {
                // All finish at once: none beneath the top comes back to the front as the app ends.
                var activities = Activities.AsEnumerable().Reverse().ToList();
                activities.ForEach(a => a.Finish());
                activities.ForEach(Remove);

                Dialog.DismissAll();
            });
            _main.Quit();
            Application.Attach(null, null);
        }

        /// <summary>
        /// The permissions the system's prompt now asks the user for, or null when it shows none.
        /// </summary>
        public IReadOnlyList<string> PermissionRequest
        {
            get
            {
                lock (_task)
                {
                    return _prompt?.Permissions;
                }
            }
        }

        /// <summary>
        /// The user's answer at the system's prompt: each permission it asks for that the app
        /// lacks is granted, or refused; the activity that asked hears the results, then resumes.
        /// </summary>
        public void AnswerPermissionRequest(bool allow)
        {
            RunOnMainSync(() =>
            {
                var (activity, permissions, requestCode) = _prompt ?? throw new InvalidOperationException("no permission request shows");
                lock (_task)
                {
                    _prompt = null;
                }

                var manager = activity.PackageManager;
                foreach (var permission in permissions.Where(p => manager.CheckPermission(p, activity.PackageName) != Permission.Granted))
                {
                    manager.Answer(permission, allow);
                }

                if (activity.IsDestroyed)
                {
                    return;
                }

                activity.OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, p => manager.CheckPermission(p, activity.PackageName)));
                if (activity.IsStarted && !activity.IsResumed && activity == Activities.LastOrDefault(a => !a.IsFinishing))
                {
                    activity.PerformResume();
                }
            });
        }

        /// <summary>
        /// The system's prompt over the activity, which pauses under it; false while one shows
        /// already (one request at a time).
        /// </summary>
        internal bool Ask(Activity activity, string[] permissions, int requestCode)
        {
            lock (_task)
            {
                if (_prompt != null)
                {
                    return false;
                }

                _prompt = (activity, permissions, requestCode);
            }

            new Handler(_main).Post(() =>
            {
                if (activity.IsResumed)
                {
                    activity.PerformPause();
                }
            });
            return true;
        }

        /// <summary>
        /// An activity the app started: brought up on the main thread.
        /// </summary>
        internal void Started(Intent intent) => new Handler(_main).Post(() => Launch(intent));

        /// <summary>
        /// An activity that finished: destroyed on the main thread.
        /// </summary>
        internal void Finished(Activity activity) => new Handler(_main).Post(() => Remove(activity));

        private void Launch(Intent intent)
        {
            if (intent.Component == null || _finished)
            {
                // Another app's screen (settings, browser, share sheet): no other app runs here; nor does
                // an app that has ended.
                return;
            }

            var type = Java.Lang.Class.ForName(intent.Component.ClassName).Type;
            var attribute = type.GetCustomAttribute<ActivityAttribute>() ?? new ActivityAttribute();
            var singleTop = attribute.LaunchMode != LaunchMode.Multiple || intent.Flags.HasFlag(ActivityFlags.SingleTop);
            var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            var top = Activities.LastOrDefault(a => !a.IsFinishing);

            if (intent.Flags.HasFlag(ActivityFlags.ClearTask))
            {
                Activities.ToList().ForEach(a => a.Finish());
            }
            else if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || attribute.LaunchMode == LaunchMode.SingleTask || attribute.LaunchMode == LaunchMode.SingleInstance))
            {
                Activities.SkipWhile(a => a != existing).Skip(1).ToList().ForEach(a => a.Finish());
                if (singleTop)
                {
                    existing.Intent = intent;
                    existing.PerformNewIntent(intent);
                    Activities.Where(a => a.IsFinishing).ToList().ForEach(Remove);
                    return;
                }

                existing.Finish();
            }
            else if (top != null && top == existing && singleTop)
            {
                top.Intent = intent;
                top.PerformNewIntent(intent);
                return;
            }

            var shown = Activities.LastOrDefault(a => a.IsResumed);
            shown?.PerformPause();

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            lock (_task)
            {
                _task.Add(activity);
            }

            activity.PerformCreate(null);
            if (activity.IsFinishing)
            {
                Remove(activity);
                if (shown != null && !shown.IsFinishing)
                {
                    shown.PerformResume();
                }

                Activities.Where(a => a.IsFinishing).ToList().ForEach(Remove);
                return;
            }

            activity.PerformStart();
            activity.PerformResume();
            if (shown != null && shown.IsStarted)
            {
                shown.PerformStop();
            }

            if (shown?.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                shown.Finish();
            }

            Activities.Where(a => a.IsFinishing).ToList().ForEach(Remove);
        }

        /// <summary>
        /// Destroys a finished activity; when it was on top, the one below comes back first.
        /// </summary>
        private void Remove(Activity activity)
        {
            lock (_task)
            {
                if (!_task.Contains(activity))
                {
                    return;
                }
            }

            if (activity.IsResumed)
            {
                activity.PerformPause();
            }

            lock (_task)
            {
                _task.Remove(activity);
            }

            var top = Activities.LastOrDefault(a => !a.IsFinishing);
            if (top != null && !top.IsResumed && activity.IsStarted)
            {
                if (!top.IsStarted)
                {
                    top.PerformRestart();
                }

                top.PerformResume();
            }

            if (activity.IsStarted)
            {
                activity.PerformStop();
            }

            if (!activity.IsDestroyed)
            {
                activity.PerformDestroy();
            }
        }
    }
}
