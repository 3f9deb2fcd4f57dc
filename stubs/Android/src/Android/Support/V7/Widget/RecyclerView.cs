// Stand-in for the Android support library (not served): Android.Support.V7.Widget.RecyclerView, a list of views made by an adapter.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Support.V7.Widget
{
    /// <summary>
    /// Holds one child per item of its adapter, made and bound by the adapter; when the adapter's
    /// data change, the children are made again. Nothing is recycled (the host does not scroll).
    /// </summary>
    public class RecyclerView : ViewGroup
    {
        private Adapter _adapter;
        private LayoutManager _layoutManager;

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

        public Adapter GetAdapter() => _adapter;

        public virtual void SetAdapter(Adapter adapter)
        {
            _adapter?.Detach(this);
            _adapter = adapter;
            _adapter?.Attach(this);
            Populate();
        }

        public LayoutManager GetLayoutManager() => _layoutManager;

        public virtual void SetLayoutManager(LayoutManager layout) => _layoutManager = layout;

        /// <summary>
        /// Makes and binds a child for each item of the adapter.
        /// </summary>
        internal void Populate()
        {
            RemoveAllViews();
            if (_adapter == null)
            {
                return;
            }

            for (var position = 0; position < _adapter.ItemCount; position++)
            {
                var holder = _adapter.OnCreateViewHolder(this, _adapter.GetItemViewType(position));
                holder.Position = position;
                _adapter.OnBindViewHolder(holder, position);
                AddView(holder.ItemView);
            }
        }

        protected override void OnMeasure(int widthSpec, int heightSpec) =>
            global::Android.Widget.LinearStack.Measure(this, _layoutManager?.IsVertical ?? true, widthSpec, heightSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int l, int t, int r, int b) => global::Android.Widget.LinearStack.Layout(this, _layoutManager?.IsVertical ?? true);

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

            internal void Attach(RecyclerView recyclerView) => _recyclerView = recyclerView;

            internal void Detach(RecyclerView recyclerView) => _recyclerView = null;
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView ?? throw new ArgumentNullException(nameof(itemView));
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public View ItemView { get; }

            internal int Position { get; set; } = -1;

            public int AdapterPosition => Position;

            public int LayoutPosition => Position;
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            internal virtual bool IsVertical => true;
        }
    }
}
