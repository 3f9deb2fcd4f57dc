// Stand-in for the Android support library (not served): Android.Support.Design.Widget.TabLayout, a row of tabs.
using Android.Content;
using Android.Util;

namespace Android.Support.Design.Widget
{
    public class TabLayout : Android.Widget.FrameLayout
    {
        public TabLayout(Context context) : base(context)
        {
        }

        public TabLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
