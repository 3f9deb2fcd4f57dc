/*
 * Reads the app's version, build number and label from the Android package manager once, at
 * construction, and exposes them through IAppInfo together with the OS release. It can also
 * compare that OS release against a major.minor pair.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Gandalf.Classes;

namespace Gandalf.Droid.Platform.Cloud
{
    public class DroidAppInfo : IAppInfo
    {
        private readonly Context _context;
        private readonly PackageInfo _packageInfo;

        public DroidAppInfo(Context context)
        {
            _context = context;
            _packageInfo = _context.PackageManager.GetPackageInfo(_context.PackageName, PackageInfoFlags.Activities);
            AppVersion = _packageInfo.VersionName;
            AppVersionBuild = $"{AppVersion}.{_packageInfo.VersionCode}";
            AppName = context.ApplicationInfo.LoadLabel(context.PackageManager);
        }

        #region IAppInfo

        public string AppVersion { get; private set; }
        public string AppVersionBuild { get; private set; }
        public string AppName { get; private set; }
        public string AppSystemVersion => Android.OS.Build.VERSION.Release;
        public DateTime AppManufactureDate => BuildInfo.TimeStampUtc;
        public AppConfiguration AppConfiguration => AppConfiguration.Production;
        public bool DoesSystemSupportVersion(int major, int minor)
        {
            var systemVersion = AppSystemVersion;
            // System.Version needs at least two parts, so a single-number release such as "10"
            // becomes "10.0". Comparing that with (9, 0) gives a positive result, and the method
            // returns true.
            if (systemVersion != null && !systemVersion.Contains("."))
            {
                systemVersion += ".0";
            }

            return new Version(systemVersion).CompareTo(new Version(major, minor)) >= 0;
        }

        #endregion
    }
}
