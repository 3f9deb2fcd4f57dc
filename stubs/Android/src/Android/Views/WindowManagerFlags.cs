// Stand-in for Mono.Android (not served): Android.Views.WindowManagerFlags, the behaviour flags of a window.
using System;

namespace Android.Views
{
    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 0x2,
        NotFocusable = 0x8,
        NotTouchable = 0x10,
        NotTouchModal = 0x20,
        KeepScreenOn = 0x80,
        LayoutNoLimits = 0x200,
        Fullscreen = 0x400,
        DismissKeyguard = 0x400000,
        ShowWhenLocked = 0x80000,
        TurnScreenOn = 0x200000,
        TranslucentStatus = 0x4000000,
        TranslucentNavigation = 0x8000000,
        DrawsSystemBarBackgrounds = int.MinValue,
    }
}
