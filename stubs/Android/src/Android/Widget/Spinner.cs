// Stand-in for Mono.Android (not served): Android.Widget.Spinner, one item of its adapter chosen.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    /// <summary>
    /// Shows the view of its selected item. The first item is selected once the adapter has items;
    /// each new selection is told to the ItemSelected handlers.
    /// </summary>
    public class Spinner : AdapterView<IListAdapter>
    {
        private IListAdapter _adapter;

        public Spinner(Context context) : base(context)
        {
        }

        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected Spinner(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public int SelectedItemPosition { get; private set; } = -1;

        public override IListAdapter Adapter
        {
            get => _adapter;
            set
            {
                BaseAdapter.MoveHandler(_adapter, value, OnDataSetChanged);
                _adapter = value;

                SelectedItemPosition = -1;
                OnDataSetChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The handlers are told at once, on every call, even for the position already selected;
        /// Android tells them later, after layout, and only when the selection has changed.
        /// </summary>
        public void SetSelection(int position)
        {
            SelectedItemPosition = position;
            RemoveAllViews();
            var view = _adapter.GetView(position, null, this);
            AddView(view);
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, _adapter.GetItemId(position)));
        }

        private void OnDataSetChanged(object sender, EventArgs e)
        {
            var count = _adapter?.Count ?? 0;
            if (count == 0)
            {
                SelectedItemPosition = -1;
                RemoveAllViews();
                return;
            }

            SetSelection(Math.Clamp(SelectedItemPosition, 0, count - 1));
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            OverlayLayout.Measure(this, widthMeasureSpec, heightMeasureSpec, SetMeasuredDimension);

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom) => OverlayLayout.Layout(this);
    }
}
