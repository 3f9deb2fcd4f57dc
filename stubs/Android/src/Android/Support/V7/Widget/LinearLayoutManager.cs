// Stand-in for the Android support library (not served): Android.Support.V7.Widget.LinearLayoutManager, items of a recycler view in a row or column.
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    using View = Android.Views.View;

    /// <summary>
    /// An item is visible when part of it is inside the recycler view at its scroll position,
    /// completely visible when all of it is.
    /// </summary>
    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Horizontal = 0;
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false)
        {
        }

        public LinearLayoutManager(Context context, int orientation, bool reverseLayout)
        {
            Orientation = orientation;
            ReverseLayout = reverseLayout;
        }

        public LinearLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context)
        {
        }

        public int Orientation { get; set; }

        public bool ReverseLayout { get; set; }

        internal override bool IsVertical => Orientation == Vertical;

        public int FindFirstVisibleItemPosition() => Find(false, true);

        public int FindFirstCompletelyVisibleItemPosition() => Find(true, true);

        public int FindLastCompletelyVisibleItemPosition() => Find(true, false);

        /// <summary>
        /// The way to the item from the first item: a unit along the orientation, backwards
        /// before it.
        /// </summary>
        public PointF ComputeScrollVectorForPosition(int targetPosition)
        {
            if (RecyclerView == null || RecyclerView.ChildCount == 0)
            {
                return null;
            }

            var direction = (targetPosition < FindFirstVisibleItemPosition()) != ReverseLayout ? -1f : 1f;
            return IsVertical ? new PointF(0, direction) : new PointF(direction, 0);
        }

        public override void SmoothScrollToPosition(RecyclerView recyclerView, RecyclerView.State state, int position) =>
            StartSmoothScroll(new LinearSmoothScroller(recyclerView.Context) { TargetPosition = position });

        private int Find(bool completely, bool first)
        {
            if (RecyclerView == null)
            {
                return -1;
            }

            var start = IsVertical ? RecyclerView.ScrollY : RecyclerView.ScrollX;
            var end = start + (IsVertical ? RecyclerView.Height : RecyclerView.Width);
            var positions = Enumerable.Range(0, RecyclerView.ChildCount).Where(i =>
            {
                var child = RecyclerView.GetChildAt(i);
                var from = IsVertical ? child.Top : child.Left;
                var to = IsVertical ? child.Bottom : child.Right;
                return completely ? from >= start && to <= end : to > start && from < end;
            }).ToList();
            return positions.Count == 0 ? -1 : first ? positions.First() : positions.Last();
        }
    }
}
