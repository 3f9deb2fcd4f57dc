// Stand-in for Mono.Android (not served): Android.Widget.AdapterView, a view whose children come from an adapter.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        /// <summary>
        /// Runs the ItemClick handlers for the item, and tells whether there were any.
        /// </summary>
        public virtual bool PerformItemClick(View view, int position, long id)
        {
            // Plays no click sound and sends no accessibility event, as Android does; it only runs
            // the handlers.
            var handlers = ItemClick;
            handlers?.Invoke(this, new ItemClickEventArgs(this, view, position, id));
            return handlers != null;
        }

        public bool PerformItemLongClick(View view, int position, long id)
        {
            var handlers = ItemLongClick;
            if (handlers == null)
            {
                return false;
            }

            var args = new ItemLongClickEventArgs(true, this, view, position, id);
            handlers(this, args);
            return args.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id)
            {
                Parent = parent;
                View = view;
                Position = position;
                Id = id;
            }

            public AdapterView Parent { get; }

            public View View { get; }

            public int Position { get; }

            public long Id { get; }
        }

        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
            }
        }

        public class ItemLongClickEventArgs : ItemClickEventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) : base(parent, view, position, id)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }
    }

    /// <summary>
    /// T must be a list adapter here, a narrower bound than Mono.Android's AdapterView&lt;T&gt;,
    /// which takes any adapter.
    /// </summary>
    public abstract class AdapterView<T> : AdapterView where T : class, IListAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected AdapterView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        protected AdapterView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public abstract T Adapter { get; set; }
    }
}
