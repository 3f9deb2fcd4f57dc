// Stand-in for Mono.Android (not served): Android.Views.InputMethods.ShowFlags, how the soft keyboard is asked for.
using System;

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ShowFlags
    {
        Implicit = 1,
        Forced = 2,
    }
}
