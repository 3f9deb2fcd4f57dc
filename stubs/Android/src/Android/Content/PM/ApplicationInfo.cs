// Stand-in for Mono.Android (not served): Android.Content.PM.ApplicationInfo, what the host knows of the app.
using Android.App;

namespace Android.Content.PM
{
    /// <summary>
    /// The app's label is the name of its application class's assembly; it runs under the host
    /// process's user.
    /// </summary>
    public class ApplicationInfo : Java.Lang.Object
    {
        private readonly Application _application;

        internal ApplicationInfo(Application application)
        {
            _application = application;
        }

        public int Uid => System.Environment.ProcessId;

        public string PackageName => _application.PackageName;

        public string LoadLabel(PackageManager pm) => _application.GetType().Assembly.GetName().Name;
    }
}
