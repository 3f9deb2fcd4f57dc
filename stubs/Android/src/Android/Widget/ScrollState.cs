// Stand-in for Mono.Android (not served): Android.Widget.ScrollState, whether a list is being scrolled.
namespace Android.Widget
{
    public enum ScrollState
    {
        Idle = 0,
        TouchScroll = 1,
        Fling = 2,
    }
}
