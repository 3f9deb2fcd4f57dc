// Stand-in for Mono.Android (not served): Android.App.IntentService, a service that handles intents one by one.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>
    /// Each start hands its intent to OnHandleIntent, one after another, off the main thread.
    /// </summary>
    public abstract class IntentService : Service
    {
        private readonly object _gate = new object();

        protected IntentService()
        {
        }

        protected IntentService(string name)
        {
            Name = name;
        }

        public string Name { get; }

        protected IntentService(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId)
        {
            System.Threading.Tasks.Task.Run(() =>
            {
                lock (_gate)
                {
                    OnHandleIntent(intent);
                }
            });
            return StartCommandResult.NotSticky;
        }

        public override IBinder OnBind(Intent intent) => null;

        protected abstract void OnHandleIntent(Intent intent);
    }
}
