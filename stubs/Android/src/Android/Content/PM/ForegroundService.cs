// Stand-in for Mono.Android (not served): Android.Content.PM.ForegroundService, what a foreground service does.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ForegroundService
    {
        TypeNone = 0,
        TypeDataSync = 1,
        TypeMediaPlayback = 2,
        TypePhoneCall = 4,
        TypeLocation = 8,
        TypeConnectedDevice = 16,
    }
}
