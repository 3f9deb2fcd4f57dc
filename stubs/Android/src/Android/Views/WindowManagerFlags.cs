// Stand-in for Mono.Android (not served): Android.Views.WindowManagerFlags, the behaviour flags of a window.
using System;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 0x2,
        NotFocusable = 0x8,
        KeepScreenOn = 0x80,
        Fullscreen = 0x400,
        TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000,
        DrawsSystemBarBackgrounds = int.MinValue,
    }
}
