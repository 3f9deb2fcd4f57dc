// Stand-in for Mono.Android (not served): Android.Runtime.PreserveAttribute, keeps members from the linker.
using System;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers { get; set; }

        public bool Conditional { get; set; }
    }
}
