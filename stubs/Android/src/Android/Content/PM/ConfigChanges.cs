// Stand-in for Mono.Android (not served): Android.Content.PM.ConfigChanges, configuration changes an activity handles itself.
using System;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Locale = 0x4,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenSize = 0x400,
        UiMode = 0x200,
    }
}
