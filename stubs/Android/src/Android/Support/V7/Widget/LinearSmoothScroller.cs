// Stand-in for the Android support library (not served): Android.Support.V7.Widget.LinearSmoothScroller, scrolls a recycler view to a position.

namespace Android.Support.V7.Widget
{
    public class LinearSmoothScroller : Java.Lang.Object
    {
    }
}
