// Stand-in for Mono.Android (not served): Android.App.ServiceAttribute, a service's manifest entry.
using System;
using Android.Content.PM;

namespace Android.App
{
    /// <summary>
    /// Lacks Mono.Android's Name, Process and Icon properties.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Label { get; set; }

        public bool Exported { get; set; }

        public bool Enabled { get; set; }

        public bool DirectBootAware { get; set; }

        public string Permission { get; set; }

        public ForegroundService ForegroundServiceType { get; set; }
    }
}
