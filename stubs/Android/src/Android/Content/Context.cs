// Stand-in for Mono.Android (not served): Android.Content.Context, the app's handle on its host.
using System;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;

namespace Android.Content
{
    /// <summary>
    /// Every context of the process belongs to the one application, which holds what they share:
    /// its package name, files folder, preferences, receivers, started activities and services,
    /// resources and system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ActivityService = "activity";
        public const string AudioService = "audio";
        public const string BluetoothService = "bluetooth";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string KeyguardService = "keyguard";
        public const string LayoutInflaterService = "layout_inflater";
        public const string NotificationService = "notification";
        public const string TelecomService = "telecom";
        public const string TelephonyService = "phone";
        public const string WindowService = "window";

        protected Context()
        {
        }

        protected Context(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public virtual Context ApplicationContext => Application.Context;

        public virtual string PackageName => ApplicationContext.PackageName;

        public virtual Java.IO.File FilesDir => ApplicationContext.FilesDir;

        public virtual Java.IO.File CacheDir => ApplicationContext.CacheDir;

        public virtual Resources Resources => ApplicationContext.Resources;

        public virtual AssetManager Assets => ApplicationContext.Assets;

        public virtual ContentResolver ContentResolver => ApplicationContext.ContentResolver;

        public virtual ApplicationInfo ApplicationInfo => ApplicationContext.ApplicationInfo;

        public virtual Looper MainLooper => Looper.MainLooper;

        public virtual PackageManager PackageManager => ApplicationContext.PackageManager;

        public Permission CheckSelfPermission(string permission) => PackageManager.CheckPermission(permission, PackageName);

        public virtual Resources.Theme Theme => ApplicationContext.Theme;

        public virtual void SetTheme(int resid)
        {
        }

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) =>
            ApplicationContext.GetSharedPreferences(name, mode);

        public virtual Java.Lang.Object GetSystemService(string name) => ApplicationContext.GetSystemService(name);

        /// <summary>
        /// Returns the sticky intent of the filter's actions; the host keeps none, so null.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) =>
            ApplicationContext.RegisterReceiver(receiver, filter);

        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => ApplicationContext.UnregisterReceiver(receiver);

        public virtual void SendBroadcast(Intent intent) => ApplicationContext.SendBroadcast(intent);

        public virtual void StartActivity(Intent intent) => ApplicationContext.StartActivity(intent);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        /// <summary>
        /// The options (how the activity comes in) are not used: the host shows no animation.
        /// </summary>
        public virtual void StartActivity(Intent intent, OS.Bundle options) => StartActivity(intent);

        public virtual ComponentName StartService(Intent intent) => ApplicationContext.StartService(intent);

        public ComponentName StartForegroundService(Intent service) => StartService(service);

        public virtual bool StopService(Intent intent) => ApplicationContext.StopService(intent);

        public string GetString(int resId) => Resources.GetString(resId);

        public Graphics.Drawables.Drawable GetDrawable(int id) => Resources.GetDrawable(id, Theme);
    }
}
