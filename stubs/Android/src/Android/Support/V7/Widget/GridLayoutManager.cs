// Stand-in for the Android support library (not served): Android.Support.V7.Widget.GridLayoutManager, items of a recycler view in a grid.
using Android.Content;

namespace Android.Support.V7.Widget
{
    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context)
        {
            SpanCount = spanCount;
        }

        public int SpanCount { get; set; }
    }
}
