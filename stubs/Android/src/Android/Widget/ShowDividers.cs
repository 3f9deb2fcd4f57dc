// Stand-in for Mono.Android (not served): Android.Widget.ShowDividers, where a linear layout draws dividers.
using System;

namespace Android.Widget
{
    [Flags]
    public enum ShowDividers
    {
        None = 0,
        Beginning = 1,
        Middle = 2,
        End = 4,
    }
}
