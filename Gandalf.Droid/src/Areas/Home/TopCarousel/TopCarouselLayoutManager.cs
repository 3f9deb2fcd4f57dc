/*
 * Supplies the carousel's horizontal linear layout with a custom smooth scroll. Each
 * SmoothScrollToPosition request builds a new scroller aimed at the position and starts it. The
 * scroller asks this layout manager for the scroll direction and derives its speed from screen
 * density.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Util;

namespace Gandalf.Droid.Areas.Home.TopCarousel
{
    public class TopCarouselLayoutManager : LinearLayoutManager
    {
        private Context _context;
        TopCarouselSmoothScroller _topCarouselSmoothScroller;

        public TopCarouselLayoutManager(Context context)
            : base(context)
        {
            Initialize(context);
        }

        public TopCarouselLayoutManager(Context context, int orientation, bool reverseLayout)
            : base(context, orientation, reverseLayout)
        {
            Initialize(context);
        }

        public TopCarouselLayoutManager(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes)
            : base(context, attrs, defStyleAttr, defStyleRes)
        {
            Initialize(context);
        }

        private void Initialize(Context context)
        {
            _context = context;
        }

        public override void SmoothScrollToPosition(RecyclerView recyclerView, RecyclerView.State state, int position)
        {
            // A fresh scroller is built for each request, and the field holds only the latest one.
            _topCarouselSmoothScroller = new TopCarouselSmoothScroller(_context, this) { TargetPosition = position };
            StartSmoothScroll(_topCarouselSmoothScroller);
        }
    }

    public class TopCarouselSmoothScroller : LinearSmoothScroller
    {
        TopCarouselLayoutManager _topCarouselLayoutManager;
        /// <summary>
        /// Time spent scrolling one inch of distance.
        /// </summary>
        const float MillisecondsPerInch = 60f;

        public TopCarouselSmoothScroller(Context context, TopCarouselLayoutManager topCarouselLayoutManager)
            : base(context)
        {
            _topCarouselLayoutManager = topCarouselLayoutManager;
        }

        public override PointF ComputeScrollVectorForPosition(int targetPosition)
        {
            // Direction comes from the linear layout manager, which accounts for its orientation
            // and reverse setting.
            return _topCarouselLayoutManager.ComputeScrollVectorForPosition(targetPosition);
        }

        protected override float CalculateSpeedPerPixel(DisplayMetrics displayMetrics)
        {
            // Milliseconds per pixel equals 60 divided by the screen dpi: at 480 dpi that is 0.125
            // ms per pixel, so 1000 pixels take about 125 ms.
            return (MillisecondsPerInch / (int)displayMetrics.DensityDpi);
        }
    }
}
