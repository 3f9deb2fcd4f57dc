// Stand-in for Mono.Android (not served): Android.App.PendingIntentFlags, how a pending intent meets an earlier one.
using System;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 0x4000000,
        OneShot = 0x40000000,
        NoCreate = 0x20000000,
        CancelCurrent = 0x10000000,
        UpdateCurrent = 0x8000000,
    }
}
