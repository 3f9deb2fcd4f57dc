// Stand-in for Mono.Android (not served): Android.Widget.BaseAdapter, the base of list adapters.
using System;
using Android.Runtime;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Tells the list views that show it when its data change.
    /// </summary>
    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        protected BaseAdapter()
        {
        }

        protected BaseAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        internal event EventHandler DataSetChanged;

        public abstract int Count { get; }

        public virtual bool HasStableIds => false;

        public virtual int ViewTypeCount => 1;

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public virtual int GetItemViewType(int position) => 0;

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged() => DataSetChanged?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Moves a view's handler of data changes from the adapter it showed to the one it shows now.
        /// </summary>
        internal static void MoveHandler(IListAdapter old, IListAdapter now, EventHandler handler)
        {
            if (old is BaseAdapter oldAdapter)
            {
                oldAdapter.DataSetChanged -= handler;
            }

            if (now is BaseAdapter newAdapter)
            {
                newAdapter.DataSetChanged += handler;
            }
        }
    }
}
