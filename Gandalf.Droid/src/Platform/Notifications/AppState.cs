/*
 * Reports whether this app's package is running in a foreground process. It scans the
 * ActivityManager's running processes for one with Foreground importance whose package list holds
 * the context's package name. Any exception is logged and the answer falls back to false.
 */
using System;

using Android.App;
using Android.Content;

namespace Gandalf.Droid.Platform.Notifications
{
    public static class AppState
    {
        static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger(typeof(AppState));

        public static bool IsInForeground(Context context)
        {
            bool result = false;
            try
            {
                ActivityManager manager = (ActivityManager)context.GetSystemService(Context.ActivityService);

                foreach (ActivityManager.RunningAppProcessInfo process in manager.RunningAppProcesses)
                {
                    if (process.Importance == Importance.Foreground)
                    {
                        foreach (string activeProcess in process.PkgList)
                        {
                            if (activeProcess.Equals(context.PackageName))
                            {
                                // The scan continues after a match, and the flag can only turn
                                // true, never back to false.
                                result = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e, $"Exception thrown in {nameof(AppState)}.{nameof(AppState.IsInForeground)}.");
            }

            return result;
        }
    }
}
