// Stand-in for Mono.Android (not served): Android.App.ActivityManager, the processes and tasks of the phone.
using System.Collections.Generic;
using Android.OS;

namespace Android.App
{
    /// <summary>
    /// The host runs the app's one process, in the foreground, in one task.
    /// </summary>
    public class ActivityManager : Java.Lang.Object
    {
        private readonly AppTask _task = new AppTask();

        internal ActivityManager()
        {
        }

        public IList<RunningAppProcessInfo> RunningAppProcesses =>
            new List<RunningAppProcessInfo> { new RunningAppProcessInfo(Application.Context.PackageName, System.Environment.ProcessId, Application.Context.ApplicationInfo.Uid, Importance.Foreground) };

        public IList<AppTask> AppTasks => new List<AppTask> { _task };

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public RunningAppProcessInfo(string processName, int pid, int uid, Importance importance)
            {
                ProcessName = processName;
                Pid = pid;
                Uid = uid;
                Importance = importance;
            }

            public string ProcessName { get; }

            /// <summary>
            /// The packages running in the process: the app's.
            /// </summary>
            public string[] PkgList => new[] { Application.Context.PackageName };

            public int Pid { get; }

            public int Uid { get; }

            public Importance Importance { get; }
        }

        public class AppTask : Java.Lang.Object
        {
            public bool ExcludeFromRecents { get; private set; }

            public void SetExcludeFromRecents(bool exclude) => ExcludeFromRecents = exclude;
        }
    }
}
