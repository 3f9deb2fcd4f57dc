// Stand-in for Mono.Android (not served): Android.App.ActivityAttribute, an activity's manifest entry.
using System;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// Declares only seven of Mono.Android's manifest properties; Exported and Icon, for instance,
    /// are absent.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public string Theme { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public LaunchMode LaunchMode { get; set; }
    }
}
