// Stand-in for the Android support library (not served): Android.Support.V4.App.JobIntentService, a service that handles queued work.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Support.V4.App
{
    /// <summary>
    /// Work queued for a service class is handed to a new instance's OnHandleWork, one piece
    /// after another, off the main thread.
    /// </summary>
    public abstract class JobIntentService : Service
    {
        private static readonly object Gate = new object();

        public override IBinder OnBind(Intent intent) => null;

        protected abstract void OnHandleWork(Intent intent);

        public static void EnqueueWork(Context context, Java.Lang.Class cls, int jobId, Intent work)
        {
            var service = (JobIntentService)Activator.CreateInstance(cls.Type, true);
            System.Threading.Tasks.Task.Run(() =>
            {
                lock (Gate)
                {
                    service.OnHandleWork(work);
                }
            });
        }
    }
}
