/*
 * MvvmCross list adapter for smart buttons that raises DataSetChanged after each base change
 * notification. It builds each item view from the template and marks it left, center or right by
 * its position.
 */
using System;
using System.Collections.Specialized;
using Android.Content;
using Android.Runtime;
using Android.Views;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Binding.ExtensionMethods;

namespace Gandalf.Droid.Areas.Home.Cards.SmartButtons
{
    public class SmartButtonsAdapter: MvxAdapter, IMvxAdapterWithChangedEvent
    {
        public SmartButtonsAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext) { }
        protected SmartButtonsAdapter(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;
        public override void NotifyDataSetChanged()
        {
            // The parameterless overload becomes a Reset event, so listeners get the same event
            // type for both calls.
            NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged(e);
            // Listeners run after the base adapter has handled the change.
            DataSetChanged?.Invoke(this, e);
        }

        #region GetView

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = GetRawItem(position);
            return GetBindableView(convertView, item, ItemTemplateId, position);
        }

        protected View GetBindableView(View convertView, object dataContext, int templateId, int position)
        {
            return CreateView(convertView, dataContext, templateId, position);
        }

        /// <summary>
        /// A custom definition of the CreateView method that always inflates a new item view.
        /// </summary>
        private View CreateView(View convertView, object dataContext, int templateId, int position)
        {
            // The template must inflate to a SmartButtonItemView; otherwise the cast yields null
            // and the next line throws.
            var view = BindingContext.LayoutInflaterHolder.LayoutInflater.Inflate(templateId, null) as SmartButtonItemView;
            SetSmartButtonPlacement(view, position);
            view.DataContext = dataContext;
            return view;
        }

        private void SetSmartButtonPlacement(SmartButtonItemView smartButton, int position)
        {
            // Position 0 wins over "last", so a single item is Left. Example: three items give
            // Left, Center, Right.
            if (position == 0) smartButton.PlacementEnum = SmartButtonItemView.Placement.Left;
            else if (position + 1 == ItemsSource.Count()) smartButton.PlacementEnum = SmartButtonItemView.Placement.Right;
            else smartButton.PlacementEnum = SmartButtonItemView.Placement.Center;
        }
        #endregion
    }
}
