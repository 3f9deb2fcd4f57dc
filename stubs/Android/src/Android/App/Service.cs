// Stand-in for Mono.Android (not served): Android.App.Service, a component that runs without a screen.
using System;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Android.App
{
    /// <summary>
    /// The host makes a started service and runs OnCreate, then OnStartCommand for each start
    /// (PerformStart); StopSelf ends it.
    /// </summary>
    public abstract class Service : ContextWrapper
    {
        private int _foregroundId;

        protected Service() : base(Application.Context)
        {
        }

        protected Service(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            AttachBaseContext(Application.Context);
        }

        public Application Application => (Application)Application.Context;

        public bool IsForeground => _foregroundId != 0;

        public bool IsStopped { get; private set; }

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) =>
            StartCommandResult.Sticky;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Shows the notification for as long as the service runs in the foreground.
        /// </summary>
        public void StartForeground(int id, Notification notification)
        {
            _foregroundId = id;
            NotificationManager.FromContext(this).Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && _foregroundId != 0)
            {
                NotificationManager.FromContext(this).Cancel(_foregroundId);
            }

            _foregroundId = 0;
        }

        public void StopSelf()
        {
            IsStopped = true;
            StopForeground(true);
            Application.StopService(new Intent(this, GetType()));
        }
    }
}
