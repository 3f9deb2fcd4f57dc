// Stand-in for Mono.Android (not served): Android.Views.ViewConfiguration, the platform's touch and timing constants.
using Android.Content;

namespace Android.Views
{
    /// <summary>
    /// Android's standard values; the slop is 8 dp at the context's density.
    /// </summary>
    public class ViewConfiguration : Java.Lang.Object
    {
        private ViewConfiguration(Context context)
        {
            ScaledTouchSlop = (int)(8 * context.Resources.DisplayMetrics.Density + 0.5f);
        }

        public static int TapTimeout => 100;

        public static int LongPressTimeout => 500;

        public int ScaledTouchSlop { get; }

        public static ViewConfiguration Get(Context context) => new ViewConfiguration(context);
    }
}
