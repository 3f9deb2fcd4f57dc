// Stand-in for MvvmCross 5.1 (not served): a linear layout with a child view per item of a list.
using System;
using System.Collections;
using System.Collections.Specialized;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.Droid.BindingContext;

namespace MvvmCross.Binding.Droid.Views
{
    /// <summary>
    /// A view group whose children its adapter makes.
    /// </summary>
    public interface IMvxWithChangeAdapter
    {
        IMvxAdapterWithChangedEvent Adapter { get; }
    }

    public static class MvxViewGroupExtensions
    {
        /// <summary>
        /// Makes the children again: one view from the adapter per item.
        /// </summary>
        public static void UpdateDataSetFromChange<TViewGroup>(this TViewGroup viewGroup, object sender, NotifyCollectionChangedEventArgs eventArgs)
            where TViewGroup : ViewGroup, IMvxWithChangeAdapter
        {
            // Every change clears and rebuilds all children in this stub, whereas the library's
            // version acts on the change's action, adding, removing, replacing or moving only the
            // affected children and refilling on Reset.
            viewGroup.RemoveAllViews();
            var adapter = viewGroup.Adapter;
            for (var position = 0; adapter != null && position < adapter.Count; position++)
            {
                viewGroup.AddView(adapter.GetView(position, null, viewGroup));
            }
        }
    }

    public class MvxAdapterWithChangedEvent : MvxAdapter, IMvxAdapterWithChangedEvent
    {
        public MvxAdapterWithChangedEvent(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        public new event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;

        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged(e);
            DataSetChanged?.Invoke(this, e);
        }
    }

    public class MvxLinearLayout : LinearLayout, IMvxWithChangeAdapter
    {
        public MvxLinearLayout(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Adapter = new MvxAdapterWithChangedEvent(context, MvxAndroidBindingContextHelpers.Current())
            {
                ItemTemplateId = MvxAttributeHelpers.ReadListItemTemplateId(context, attrs),
            };
            Adapter.DataSetChanged += (sender, e) => this.UpdateDataSetFromChange(sender, e);
        }

        protected MvxLinearLayout(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public IMvxAdapterWithChangedEvent Adapter { get; }

        [MvxSetToNullAfterBinding]
        public IEnumerable ItemsSource
        {
            get => Adapter.ItemsSource;
            set => Adapter.ItemsSource = value;
        }

        public int ItemTemplateId
        {
            get => Adapter.ItemTemplateId;
            set => Adapter.ItemTemplateId = value;
        }
    }
}
