// Stand-in for Mono.Android (not served): Android.Content.BroadcastReceiverAttribute, a receiver's manifest entry.
using System;

namespace Android.Content
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
    }
}
