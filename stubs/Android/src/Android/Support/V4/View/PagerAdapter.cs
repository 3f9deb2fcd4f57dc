// Stand-in for the Android support library (not served): Android.Support.V4.View.PagerAdapter, the pages of a view pager.

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
    }
}
