// Stand-in for Mono.Android (not served): Android.Widget.Scroller, works out scroll positions over time.

namespace Android.Widget
{
    public class Scroller : Java.Lang.Object
    {
    }
}
