// Stand-in for the Android support library (not served): Android.Support.V7.Widget.RecyclerView, a list of views made by an adapter.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// Holds one child per item of its adapter, made and bound by the adapter at its next measure;
    /// when the adapter's data change, the children are made again then. Nothing is recycled. Scrolling moves the scroll
    /// position at once; a smooth scroll goes through the settling state to idle.
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        public const int ScrollStateIdle = 0;
        public const int ScrollStateDragging = 1;
        public const int ScrollStateSettling = 2;

        private readonly List<ItemDecoration> _decorations = new List<ItemDecoration>();
        private readonly State _state = new State();
        private Adapter _adapter;
        private LayoutManager _layoutManager;
        private bool _stale;

        public RecyclerView(Context context) : base(context)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public int ScrollState { get; private set; }

        public bool NestedScrollingEnabled { get; set; } = true;

        public Adapter GetAdapter() => _adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            _adapter?.Detach(this);
            _adapter = adapter;
            _adapter?.Attach(this);
            Populate();
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        public virtual void SetLayoutManager(LayoutManager layout)
        {
            _layoutManager = layout;
            if (layout != null)
            {
                layout.RecyclerView = this;
            }

            RequestLayout();
        }

        /// <summary>
        /// Decorations here only draw below the children, and their item offsets are never asked
        /// for. Android's view insets each child by them.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor)
        {
            _decorations.Add(decor);
            RequestLayout();
        }

        /// <summary>
        /// This never flings, while Android's returns true when it starts a fling.
        /// </summary>
        public virtual bool Fling(int velocityX, int velocityY) => false;

        public virtual void OnScrollStateChanged(int state)
        {
        }

        public void ScrollToPosition(int position) => _layoutManager?.ScrollToPosition(position);

        public void SmoothScrollToPosition(int position) => _layoutManager?.SmoothScrollToPosition(this, _state, position);

        public void SmoothScrollBy(int dx, int dy)
        {
            SetScrollState(ScrollStateSettling);
            ScrollBy(dx, dy);
            SetScrollState(ScrollStateIdle);
        }

        internal void SetScrollState(int state)
        {
            if (ScrollState != state)
            {
                ScrollState = state;
                OnScrollStateChanged(state);
            }
        }

        internal void Populate()
        {
            _stale = true;
            RequestLayout();
        }

        /// <summary>
        /// Makes and binds a child for each item of the adapter.
        /// </summary>
        private void Fill()
        {
            _stale = false;
            RemoveAllViews();
            if (_adapter == null)
            {
                return;
            }

            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var viewType = _adapter.GetItemViewType(position);
                var holder = _adapter.OnCreateViewHolder(this, viewType);
                holder.Position = position;
                holder.ItemViewType = viewType;
                holder.ItemView.SetTag(HolderKey, holder);
                _adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        internal const int HolderKey = 0x7f_ff_00_02;

        public override void OnViewAdded(View child)
        {
            base.OnViewAdded(child);
            if (IsAttachedToWindow && child.GetTag(HolderKey) is ViewHolder holder)
            {
                _adapter?.OnViewAttachedToWindow(holder);
            }
        }

        internal override void DispatchAttachedToWindow()
        {
            base.DispatchAttachedToWindow();
            for (var i = 0; i < ChildCount; i++)
            {
                if (GetChildAt(i).GetTag(HolderKey) is ViewHolder holder)
                {
                    _adapter?.OnViewAttachedToWindow(holder);
                }
            }
        }

        protected override bool CheckLayoutParams(ViewGroup.LayoutParams p) => p is LayoutParams;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

        protected override ViewGroup.LayoutParams GenerateLayoutParams(ViewGroup.LayoutParams p) => new LayoutParams(p);

        protected override void OnMeasure(int widthSpec, int heightSpec)
        {
            if (_stale)
            {
                Fill();
            }

            global::Android.Widget.LinearStack.Measure(this, _layoutManager?.IsVertical ?? true, widthSpec, heightSpec, SetMeasuredDimension);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => global::Android.Widget.LinearStack.Layout(this, _layoutManager?.IsVertical ?? true);

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var decoration in _decorations)
            {
                decoration.OnDraw(canvas, this, _state);
            }

            base.DispatchDraw(canvas);
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public LayoutParams(ViewGroup.LayoutParams source) : base(source)
            {
            }
        }

        /// <summary>
        /// What the recycler view knows of its state while it lays out and draws.
        /// </summary>
        public class State : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Rect outRect, View view, RecyclerView parent, State state) => outRect.Set(0, 0, 0, 0);

            public virtual void OnDraw(Canvas c, RecyclerView parent, State state)
            {
            }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private RecyclerView _recyclerView;

            protected Adapter()
            {
            }

            protected Adapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual long GetItemId(int position) => -1;

            public void NotifyDataSetChanged() => _recyclerView?.Populate();

            /// <summary>
            /// The holder's view has been attached to the window with the recycler view.
            /// </summary>
            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder)
            {
            }

            internal void Attach(RecyclerView recyclerView) => _recyclerView = recyclerView;

            internal void Detach(RecyclerView recyclerView) => _recyclerView = null;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                // A null view throws ArgumentNullException here, while Android's throws
                // IllegalArgumentException.
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public View ItemView { get; }

            internal int Position { get; set; } = -1;

            public int AdapterPosition => Position;

            public int LayoutPosition => Position;

            public int ItemViewType { get; internal set; }
        }

        /// <summary>
        /// Places the items of a recycler view and scrolls among them.
        /// </summary>
        public abstract class LayoutManager : Java.Lang.Object
        {
            internal RecyclerView RecyclerView { get; set; }

            internal virtual bool IsVertical => true;

            public bool IsSmoothScrolling { get; private set; }

            public View FindViewByPosition(int position) => RecyclerView?.GetChildAt(position);

            public virtual void ScrollToPosition(int position)
            {
                var child = FindViewByPosition(position);
                if (child != null)
                {
                    RecyclerView.ScrollTo(IsVertical ? 0 : child.Left, IsVertical ? child.Top : 0);
                }
            }

            /// <summary>
            /// This does nothing here, while Android's logs an error asking for an override.
            /// </summary>
            public virtual void SmoothScrollToPosition(RecyclerView recyclerView, State state, int position)
            {
            }

            /// <summary>
            /// Runs the scroller to its target: settling, at the target, then idle.
            /// </summary>
            public void StartSmoothScroll(SmoothScroller smoothScroller)
            {
                IsSmoothScrolling = true;
                RecyclerView?.SetScrollState(ScrollStateSettling);
                // The scroll lands at once, while Android's scroller moves there over later
                // frames.
                ScrollToPosition(smoothScroller.TargetPosition);
                IsSmoothScrolling = false;
                RecyclerView?.SetScrollState(ScrollStateIdle);
            }
        }

        public abstract class SmoothScroller : Java.Lang.Object
        {
            public int TargetPosition { get; set; } = -1;
        }
    }
}
