// Stand-in for Mono.Android (not served): Android.Content.PM.PackageManager, what the host knows of installed apps.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Content.PM
{
    /// <summary>
    /// The app is the only app installed. It holds the permissions its manifest asks for that are
    /// not dangerous ones (normal permissions, granted at install); a dangerous one once the user
    /// grants it at the system's prompt (see Instrumentation.AnswerPermissionRequest), until then
    /// it is denied. What the user answered is kept in the data folder (permissions.txt), so a
    /// later start finds it.
    /// </summary>
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Android's dangerous permissions among those the app names, which only the user grants.
        /// </summary>
        private static readonly string[] Dangerous =
        {
            Manifest.Permission.AccessFineLocation, Manifest.Permission.AccessCoarseLocation, Manifest.Permission.AccessBackgroundLocation,
            Manifest.Permission.Camera, Manifest.Permission.RecordAudio, Manifest.Permission.AnswerPhoneCalls,
        };

        private readonly HashSet<string> _granted = new HashSet<string>();
        private readonly Dictionary<string, int> _denials = new Dictionary<string, int>();
        private readonly string _file = App.Application.DataFolder == null ? null : Path.Combine(App.Application.DataFolder, "permissions.txt");

        public PackageManager()
        {
            foreach (var line in _file != null && File.Exists(_file) ? File.ReadAllLines(_file) : new string[0])
            {
                var words = line.Split(' ');
                if (words[0] == "granted")
                {
                    _granted.Add(words[1]);
                }
                else
                {
                    _denials[words[1]] = int.Parse(words[0]);
                }
            }
        }

        public Permission CheckPermission(string permName, string packageName)
        {
            lock (_granted)
            {
                var installed = !Dangerous.Contains(permName) && Res.ResourceTable.App.Permissions.Contains(permName);
                return installed || _granted.Contains(permName) ? Permission.Granted : Permission.Denied;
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
        public void GrantPermission(string permName) => Answer(permName, true);

        /// <summary>
        /// The user's answer at the prompt: a grant, or one more refusal.
        /// </summary>
        internal void Answer(string permName, bool granted)
        {
            lock (_granted)
            {
                if (granted)
                {
                    _granted.Add(permName);
                    _denials.Remove(permName);
                }
                else
                {
                    _granted.Remove(permName);
                    _denials[permName] = _denials.GetValueOrDefault(permName) + 1;
                }

                if (_file != null)
                {
                    File.WriteAllLines(_file, _granted.Select(p => "granted " + p).Concat(_denials.Select(d => d.Value + " " + d.Key)));
                }
            }
        }

        /// <summary>
        /// Whether the system still shows its prompt for the permission: as from Android 11, not
        /// once the user has refused it twice (then only the app's settings page grants it).
        /// </summary>
        internal bool MayAsk(string permName)
        {
            lock (_granted)
            {
                return _denials.GetValueOrDefault(permName) < 2;
            }
        }
    }
}
