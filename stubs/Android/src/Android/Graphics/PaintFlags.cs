// Stand-in for Mono.Android (not served): Android.Graphics.PaintFlags, the switches of a paint.
using System;

namespace Android.Graphics
{
    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        FilterBitmap = 2,
        Dither = 4,
        UnderlineText = 8,
        StrikeThruText = 16,
    }
}
