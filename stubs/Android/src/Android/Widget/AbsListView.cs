// Stand-in for Mono.Android (not served): Android.Widget.AbsListView, a list of the views its adapter makes.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Holds one child per item of its adapter, made again whenever the adapter's data change.
    /// </summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        private IListAdapter _adapter;
        private IOnScrollListener _scrollListener;

        protected AbsListView(Context context) : base(context)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AbsListView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected AbsListView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                BaseAdapter.MoveHandler(_adapter, value, OnDataSetChanged);
                _adapter = value;

                Populate();
            }
        }

        private void OnDataSetChanged(object sender, EventArgs e) => Populate();

        private void Populate()
        {
            RemoveAllViews();
            for (var position = 0; position < (_adapter?.Count ?? 0); position++)
            {
                AddView(_adapter.GetView(position, null, this));
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            LinearStack.Measure(this, true, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        /// <summary>
        /// Each layout tells the scroll listener where the list stands, as a list does when it
        /// lays out its children.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            LinearStack.Layout(this, true);
            _scrollListener?.OnScroll(this, 0, ChildCount, _adapter?.Count ?? 0);
        }

        public interface IOnScrollListener
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
        }

        public ChoiceMode ChoiceMode { get; set; }

        /// <summary>
        /// The host shows every item at once, so the list never scrolls.
        /// </summary>
        public bool CanScrollList(int direction) => false;

        /// <summary>
        /// The listener hears where the list stands, now and after each layout: all its items in
        /// view, from the first.
        /// </summary>
        public void SetOnScrollListener(IOnScrollListener l)
        {
            _scrollListener = l;
            l?.OnScroll(this, 0, ChildCount, _adapter?.Count ?? 0);
        }

        /// <summary>
        /// Every item is in view already (see CanScrollList), so there is nowhere to scroll.
        /// </summary>
        public void SmoothScrollToPosition(int position)
        {
        }

        public void SmoothScrollBy(int distance, int duration)
        {
        }

        public Graphics.Color CacheColorHint { get; set; }
    }
}
