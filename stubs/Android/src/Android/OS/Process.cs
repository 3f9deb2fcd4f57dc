// Stand-in for Mono.Android (not served): Android.OS.Process, the app's process.
using System;

namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>
        /// Killing the app's own process ends the host's process at once, as on Android; the app
        /// may kill no other.
        /// </summary>
        public static void KillProcess(int pid)
        {
            if (pid == MyPid())
            {
                Environment.Exit(0);
            }
        }
    }
}
