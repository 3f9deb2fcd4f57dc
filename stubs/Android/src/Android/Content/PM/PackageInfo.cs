// Stand-in for Mono.Android (not served): Android.Content.PM.PackageInfo, what the host knows of an installed package.
namespace Android.Content.PM
{
    /// <summary>
    /// The app's version is that of the assembly of its application class.
    /// </summary>
    public class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(Context app)
        {
            PackageName = app.PackageName;
            var version = app.GetType().Assembly.GetName().Version ?? new System.Version(0, 0);
            VersionName = $"{version.Major}.{version.Minor}.{System.Math.Max(0, version.Build)}";
            VersionCode = System.Math.Max(0, version.Revision);
        }

        public string PackageName { get; }

        public string VersionName { get; }

        public int VersionCode { get; }
    }
}
