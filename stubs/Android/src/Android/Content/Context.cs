// Stand-in for Mono.Android (not served): Android.Content.Context, the app's handle on its host.
using System;
using Android.App;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>
    /// Every context of the process belongs to the one application, which holds what they share:
    /// its package name, files folder, preferences, receivers and system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => ApplicationContext.PackageName;

        public virtual Java.IO.File FilesDir => ApplicationContext.FilesDir;

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            ApplicationContext.GetSharedPreferences(name, mode);

        public virtual Java.Lang.Object GetSystemService(string name) => ApplicationContext.GetSystemService(name);

        /// <summary>
        /// Returns the sticky intent of the filter's actions; the host keeps none, so null.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) =>
            ApplicationContext.RegisterReceiver(receiver, filter);

        public virtual void SendBroadcast(Intent intent) => ApplicationContext.SendBroadcast(intent);
    }
}
