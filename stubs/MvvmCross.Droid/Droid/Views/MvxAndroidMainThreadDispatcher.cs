// Stand-in for MvvmCross 5.1 (not served): runs actions on Android's main thread.
using System;
using Android.OS;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.Platform;

namespace MvvmCross.Droid.Views
{
    /// <summary>
    /// On the main thread the action runs at once; from another thread it is queued to the main
    /// looper. With maskExceptions an exception of the action is traced, not thrown.
    /// </summary>
    public abstract class MvxAndroidMainThreadDispatcher : MvxMainThreadDispatcher
    {
        public override bool RequestMainThreadAction(Action action, bool maskExceptions = true)
        {
            if (Looper.MainLooper.IsCurrentThread)
            {
                Run(action, maskExceptions);
            }
            else
            {
                new Handler(Looper.MainLooper).Post(() => Run(action, maskExceptions));
            }
            return true;
        }

        private static void Run(Action action, bool maskExceptions)
        {
            if (!maskExceptions)
            {
                action();
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                MvxTrace.Trace(MvxTraceLevel.Error, "Exception on the main thread: {0}", e);
            }
        }
    }
}
