// Stand-in for Mono.Android (not served): Android.Content.PM.PackageManager, what the host knows of installed apps.
using System.Collections.Generic;

namespace Android.Content.PM
{
    /// <summary>
    /// The app is the only app installed. It holds a permission once the host grants it (there is
    /// no user to ask); until then each is denied.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        private readonly HashSet<string> _granted = new HashSet<string>();

        public Permission CheckPermission(string permName, string packageName)
        {
            lock (_granted)
            {
                return _granted.Contains(permName) ? Permission.Granted : Permission.Denied;
            }
        }

        /// <summary>
        /// Only the app itself is installed; for any other name this throws, as Android does for a
        /// package it does not have.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags) =>
            packageName == App.Application.Context.PackageName ? new PackageInfo(App.Application.Context) : throw new NameNotFoundException(packageName);

        public Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == App.Application.Context.PackageName ? new Intent(Intent.ActionMain).SetPackage(packageName) : null;

        public class NameNotFoundException : Android.Util.AndroidException
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }

        /// <summary>
        /// The host's grant of a permission to the app.
        /// </summary>
        public void GrantPermission(string permName)
        {
            lock (_granted)
            {
                _granted.Add(permName);
            }
        }
    }
}
