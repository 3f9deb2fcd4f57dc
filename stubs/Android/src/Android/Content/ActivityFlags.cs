// Stand-in for Mono.Android (not served): Android.Content.ActivityFlags, how an intent starts its activity.
using System;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        NoAnimation = 0x00010000,
        NoUserAction = 0x00040000,
        ExcludeFromRecents = 0x00800000,
        ClearTask = 0x00008000,
        GrantReadUriPermission = 0x00000001,
    }
}
