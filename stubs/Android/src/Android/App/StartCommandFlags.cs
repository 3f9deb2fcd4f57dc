// Stand-in for Mono.Android (not served): Android.App.StartCommandFlags, how a service was started.
using System;

namespace Android.App
{
    [Flags]
    public enum StartCommandFlags
    {
        Redelivery = 1,
        Retry = 2,
    }
}
