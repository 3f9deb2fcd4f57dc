// Stand-in for Mono.Android (not served): Java.Lang.JavaSystem, the clock.
using System;

namespace Java.Lang
{
    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}
