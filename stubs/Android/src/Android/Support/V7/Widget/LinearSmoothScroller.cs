// Stand-in for the Android support library (not served): Android.Support.V7.Widget.LinearSmoothScroller, scrolls a recycler view to a position.
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Android.Support.V7.Widget
{
    public class LinearSmoothScroller : RecyclerView.SmoothScroller
    {
        public LinearSmoothScroller(Context context)
        {
        }

        public virtual PointF ComputeScrollVectorForPosition(int targetPosition) => null;

        /// <summary>
        /// Milliseconds to scroll one pixel: 25 per inch.
        /// </summary>
        protected virtual float CalculateSpeedPerPixel(DisplayMetrics displayMetrics) => 25f / displayMetrics.DensityDpi;
    }
}
