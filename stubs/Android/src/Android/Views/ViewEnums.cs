// Stand-in for Mono.Android (not served): Android.Views enums: LayerType, FeedbackConstants, FeedbackFlags, StatusBarVisibility, SystemUiFlags, WindowFeatures.
using System;

namespace Android.Views
{
    /// <summary>
    /// Only some of Android's values appear, at their Android numbers; the immersive UI flags are
    /// absent.
    /// </summary>
    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2,
    }

    public enum FeedbackConstants
    {
        LongPress = 0,
        VirtualKey = 1,
        KeyboardTap = 3,
    }

    [Flags]
    public enum FeedbackFlags
    {
        IgnoreViewSetting = 1,
        IgnoreGlobalSetting = 2,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        LowProfile = 1,
        HideNavigation = 2,
        Fullscreen = 4,
        LayoutStable = 256,
        LayoutHideNavigation = 512,
        LayoutFullscreen = 1024,
        LightStatusBar = 8192,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
        ContentTransitions = 12,
        ActivityTransitions = 13,
    }
}
