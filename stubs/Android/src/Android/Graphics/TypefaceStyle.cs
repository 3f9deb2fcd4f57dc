// Stand-in for Mono.Android (not served): Android.Graphics.TypefaceStyle, bold and italic.
using System;

namespace Android.Graphics
{
    [Flags]
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }
}
