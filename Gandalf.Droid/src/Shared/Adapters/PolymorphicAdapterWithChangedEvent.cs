using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.Adapters
{
    /// <summary>
    /// Same type-to-template mapping as PolymorphicListAdapter, and raises DataSetChanged after
    /// every notification. TemplateIdByType has no checks, so it must be set before the list asks
    /// for views.
    /// </summary>
    public class PolymorphicAdapterWithChangedEvent : MvxAdapter, IMvxAdapterWithChangedEvent
    {
        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
        public IDictionary<Type, int> TemplateIdByType { get; set; }

        public PolymorphicAdapterWithChangedEvent(Context context, IMvxAndroidBindingContext bindingContext) : base(
            context, bindingContext)
        {
        }

        /// <summary>
        /// Used by the runtime when it wraps an existing Java instance.
        /// </summary>
        protected PolymorphicAdapterWithChangedEvent(IntPtr javaReference, JniHandleOwnership transfer) : base(
            javaReference, transfer)
        {
        }

        public override void NotifyDataSetChanged()
        {
            // The parameterless call is reported as Reset, so subscribers always receive event
            // args.
            NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            // The base notifies the list first, so subscribers run after the list has been told.
            base.NotifyDataSetChanged(e);
            DataSetChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns the view type which was created by ResourceId. This method needs to be overriden when a list view uses different item-views for different items
        /// </summary>
        /// <param name="position">The position of the item for which the view type is returned</param>
        /// <returns>The view type of the item under given position</returns>
        public override int GetItemViewType(int position)
        {
            var item = GetRawItem(position);
            // An item whose type is not an exact key yields -1.
            return TemplateIdByType.Keys.ToList().IndexOf(item.GetType());
        }

        public override int ViewTypeCount => Math.Max(1, TemplateIdByType?.Count ?? 1);

        protected override View GetBindableView(View convertView, object dataContext, ViewGroup parent, int templateId)
        {
            // The passed templateId is replaced; an unmapped type throws KeyNotFoundException.
            templateId = TemplateIdByType[dataContext.GetType()];
            return base.GetBindableView(convertView, dataContext, parent, templateId);
        }
    }
}
