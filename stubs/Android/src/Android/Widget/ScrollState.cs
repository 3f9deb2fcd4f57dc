// Stand-in for Mono.Android (not served): Android.Widget.ScrollState, whether a list is being scrolled.

namespace Android.Widget
{
    public enum ScrollState
    {
    }
}
