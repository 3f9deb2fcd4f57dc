// Stand-in for Mono.Android (not served): Android.Content.Res.UiMode, the kind of device and whether it is in night mode.
using System;

namespace Android.Content.Res
{
    [Flags]
    public enum UiMode
    {
        TypeNormal = 1,
        NightNo = 16,
        NightYes = 32,
        NightMask = 48,
    }
}
