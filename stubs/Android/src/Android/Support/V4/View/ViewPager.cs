// Stand-in for the Android support library (not served): Android.Support.V4.View.ViewPager, pages the user swipes through.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.View
{
    using View = Android.Views.View;

    /// <summary>
    /// Keeps the current page and the pages within OffscreenPageLimit of it made by its adapter;
    /// every page lies in the pager's frame. As Android's, it makes its first pages when first
    /// measured, and pages at once from then on. A smooth move runs the pager's scroller.
    /// </summary>
    [Register("android/support/v4/view/ViewPager")]
    public class ViewPager : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private readonly Dictionary<int, Java.Lang.Object> _items = new Dictionary<int, Java.Lang.Object>();
        private PagerAdapter _adapter;
        private int _offscreenPageLimit = 1;
        private Scroller mScroller;
        private IPageTransformer _pageTransformer;
        private bool _firstLayout = true;

        public ViewPager(Context context) : base(context)
        {
            mScroller = new Scroller(context);
        }

        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mScroller = new Scroller(context);
        }

        protected ViewPager(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            mScroller = new Scroller(Context);
        }

        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public event EventHandler<PageScrolledEventArgs> PageScrolled;

        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;

        public interface IPageTransformer
        {
            void TransformPage(View page, float position);
        }

        public int CurrentItem { get; private set; }

        public int PageMargin { get; set; }

        public int OffscreenPageLimit
        {
            get => _offscreenPageLimit;
            set
            {
                _offscreenPageLimit = Math.Max(1, value);
                Populate();
            }
        }

        public virtual PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null)
                {
                    _adapter.DataSetChanged -= OnDataSetChanged;
                    DestroyItems(_items.Keys.ToList());
                }

                _adapter = value;
                CurrentItem = 0;
                if (_adapter != null)
                {
                    _adapter.DataSetChanged += OnDataSetChanged;
                    if (_firstLayout)
                    {
                        RequestLayout();
                    }
                    else
                    {
                        Populate();
                    }
                }
            }
        }

        /// <summary>
        /// The reverseDrawingOrder argument is ignored in this stub, while Android's pager uses it
        /// to choose the order in which pages are drawn.
        /// </summary>
        public void SetPageTransformer(bool reverseDrawingOrder, IPageTransformer transformer) => _pageTransformer = transformer;

        /// <summary>
        /// This always scrolls smoothly, while Android's pager jumps without scrolling until its
        /// first layout.
        /// </summary>
        public void SetCurrentItem(int item) => SetCurrentItem(item, true);

        /// <summary>
        /// Moves to the page (kept within the adapter's pages); a smooth move scrolls there and
        /// settles, a plain one jumps.
        /// </summary>
        public virtual void SetCurrentItem(int item, bool smoothScroll)
        {
            if (_adapter == null || _adapter.Count == 0)
            {
                return;
            }

            item = Math.Clamp(item, 0, _adapter.Count - 1);
            // Android's pager returns at once when the page is already current. This stub still
            // populates, reports a scroll and, when smooth, reports settling and then idle for an
            // unchanged page.
            var changed = item != CurrentItem;
            if (smoothScroll)
            {
                PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateSettling));
                mScroller.StartScroll(CurrentItem * Width, 0, (item - CurrentItem) * Width, 0);
            }

            // The page changes at once, and idle follows settling in the same call, while
            // Android's pager moves to the page over later frames.
            CurrentItem = item;
            Populate();
            OnPageScrolled(item, 0f, 0);
            if (changed)
            {
                PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            }

            if (smoothScroll)
            {
                PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(ScrollStateIdle));
            }
        }

        protected virtual void OnPageScrolled(int position, float offset, int offsetPixels)
        {
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(position, offset, offsetPixels));
            if (_pageTransformer != null)
            {
                foreach (var item in _items)
                {
                    var page = Enumerable.Range(0, ChildCount).Select(GetChildAt).FirstOrDefault(v => _adapter.IsViewFromObject(v, item.Value));
                    if (page != null)
                    {
                        _pageTransformer.TransformPage(page, item.Key - position - offset);
                    }
                }
            }
        }

        private void OnDataSetChanged(object sender, EventArgs e)
        {
            foreach (var item in _items.ToList())
            {
                // Only PositionNone is handled here. Android's pager also moves a page whose
                // adapter reports a new position, and the current page follows it there.
                if (_adapter.GetItemPosition(item.Value) == PagerAdapter.PositionNone)
                {
                    DestroyItems(new List<int> { item.Key });
                }
            }

            CurrentItem = Math.Clamp(CurrentItem, 0, Math.Max(0, _adapter.Count - 1));
            Populate();
        }

        /// <summary>
        /// As Android's, makes no pages until the pager is in a window.
        /// </summary>
        private void Populate()
        {
            if (_adapter == null || !IsAttachedToWindow)
            {
                return;
            }

            var first = Math.Max(0, CurrentItem - _offscreenPageLimit);
            var last = Math.Min(_adapter.Count - 1, CurrentItem + _offscreenPageLimit);
            _adapter.StartUpdate(this);
            DestroyItems(_items.Keys.Where(p => p < first || p > last).ToList(), false);
            for (var position = first; position <= last; position++)
            {
                if (!_items.ContainsKey(position))
                {
                    _items[position] = _adapter.InstantiateItem(this, position);
                }
            }

            if (_items.TryGetValue(CurrentItem, out var current))
            {
                _adapter.SetPrimaryItem(this, CurrentItem, current);
            }

            _adapter.FinishUpdate(this);
        }

        private void DestroyItems(List<int> positions, bool update = true)
        {
            if (positions.Count == 0)
            {
                return;
            }

            if (update)
            {
                _adapter.StartUpdate(this);
            }

            foreach (var position in positions)
            {
                _adapter.DestroyItem(this, position, _items[position]);
                _items.Remove(position);
            }

            if (update)
            {
                _adapter.FinishUpdate(this);
            }
        }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams();

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams();

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            Populate();
            global::Android.Widget.OverlayLayout.Measure(this, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            _firstLayout = false;
            global::Android.Widget.OverlayLayout.Layout(this);
        }

        /// <summary>
        /// Every child fills the pager; a decor child (a title strip) is not a page.
        /// </summary>
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams() : base(MatchParent, MatchParent)
            {
            }

            public bool IsDecor { get; set; }
        }

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels)
            {
                Position = position;
                PositionOffset = positionOffset;
                PositionOffsetPixels = positionOffsetPixels;
            }

            public int Position { get; }

            public float PositionOffset { get; }

            public int PositionOffsetPixels { get; }
        }

        public class PageScrollStateChangedEventArgs : EventArgs
        {
            public PageScrollStateChangedEventArgs(int state)
            {
                State = state;
            }

            public int State { get; }
        }
    }
}
