/*
 * An MvxAdapter that inflates and binds a new view on every GetView call and raises DataSetChanged
 * after each notification. The parameterless NotifyDataSetChanged goes through the overload as a
 * Reset, so subscribers hear about both kinds of call. BindView sets the item as DataContext on
 * views that own a binding context and logs a warning for any other view.
 */
using System;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using MvvmCross.Platform.Platform;
using System.Collections.Specialized;
using MvvmCross.Platform.Core;
using Android.Runtime;
using Java.Lang;
using MvvmCross.Binding.Droid.BindingContext;
using Android.Content;

namespace Gandalf.Droid.Areas.Home.TopCarousel
{
    public class PureViewAdapter : MvxAdapter, IMvxAdapterWithChangedEvent
    {
        protected IMvxAndroidBindingContext _bindingContext;
        /// <summary>
        /// Set from the first GetView call; later parents do not replace it.
        /// </summary>
        ViewGroup parentView;

        public PureViewAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
            _bindingContext = bindingContext;
        }

        /// <summary>
        /// Raised after the base adapter has handled the change, with the same event args.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> DataSetChanged;

        public PureViewAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override void NotifyDataSetChanged()
        {
            NotifyDataSetChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public override void NotifyDataSetChanged(NotifyCollectionChangedEventArgs e)
        {
            base.NotifyDataSetChanged(e);
            DataSetChanged?.Invoke(this, e);
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (parentView == null)
            {
                parentView = parent;
            }
            var dataContext = GetRawItem(position);
            // convertView is not reused; each call inflates and binds a fresh view.
            return BindableView(parent, dataContext);
        }

        View BindableView(ViewGroup parent, object dataContext)
        {
            // attachToRoot is false: the parent only supplies layout params, and the list attaches
            // the returned view itself.
            var view = BindingContext.LayoutInflaterHolder.LayoutInflater.Inflate(ItemTemplateId, parent, false);
            BindView(view, dataContext);
            return view;
        }

        void BindView(View view, object dataContext)
        {
            var dataContextOwner = view as IMvxBindingContextOwner;
            if (dataContextOwner != null)
            {
                dataContextOwner.BindingContext.DataContext = dataContext;
                // Returning here skips the warning below.
                return;
            }

            if (view != null)
            {
                MvxTrace.Warning("{0} doesn't implement IMvxBindingContextOwner and therefor we can't bind viewmodel to datacontext!", view.GetType());
            }
        }
    }
}
