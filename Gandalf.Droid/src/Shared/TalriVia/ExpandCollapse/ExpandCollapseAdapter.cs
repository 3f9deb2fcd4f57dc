/*
 * Inflates one bound view per list item and sizes it inside a weight-based LinearLayout. An item
 * whose SectionViewModel is expanded gets weight 1 and zero height, so it fills the space left
 * over. Every other item gets weight 0 and a fixed height. GetView fetches the raw item,
 * GetBindableView inflates the item template under a binding context made for that item, and
 * SetupView then applies the layout parameters.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.Favorites;
using MvvmCross.Binding;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Platform.Platform;
using MvvmCross.Core.ViewModels;
using Gandalf.Droid.Shared.Adapters;

namespace Gandalf.Droid.Shared.TalriVia.ExpandCollapse
{
    public class ExpandCollapseAdapter : PolymorphicAdapterWithChangedEvent
    {
        /// <summary>
        /// Holds the per-item binding context only while one inflation runs; it is reset to null
        /// right after, so it stays null between calls.
        /// </summary>
        private IMvxAndroidBindingContext _bindingContext;

        public ExpandCollapseAdapter(Context context, IMvxAndroidBindingContext bindingContext)
            : base(context, bindingContext)
        {
        }

        public ExpandCollapseAdapter(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (ItemsSource == null)
            {
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "GetView called when ItemsSource is null");
                return null;
            }

            var dataContext = GetRawItem(position);

            return GetBindableView(parent, dataContext);
        }

        private View GetBindableView(ViewGroup parent, object dataContext)
        {
            try
            {
                // Each item gets its own binding context whose data context is the item, reusing
                // the parent's inflater holder, so bindings in the template resolve against that
                // item.
                _bindingContext = new MvxAndroidBindingContext(Context, BindingContext.LayoutInflaterHolder, dataContext);

                var view = _bindingContext.BindingInflate(ItemTemplateId, parent, false);

                _bindingContext = null;

                SetupView(dataContext, view);

                return view;
            }
            catch (Exception e)
            {
                // Any failure while inflating or sizing is only logged, and the caller then
                // receives null.
                MvxBindingTrace.Trace(MvxTraceLevel.Error, "Exception was thrown in ExpandCollapseAdapter.GetBindableView. Exception: " + e.Message);
            }

            return null;
        }

        private void SetupView(object dataContext, View view)
        {
            var sectionVM = dataContext as SectionViewModel;

            if (sectionVM != null && sectionVM.IsExpand && view != null)
            {
                var ep = view.LayoutParameters as LinearLayout.LayoutParams;

                // Zero height with weight 1 gives the expanded view all remaining space. For
                // example, with two collapsed rows it takes whatever is left after their fixed
                // heights.
                ep.Weight = 1;
                ep.Height = 0;

                view.LayoutParameters = ep;
            }
            else
            {
                SetFixedHeightLayoutParams(view);
            }
        }

        private void SetFixedHeightLayoutParams(View view)
        {
            var cp = view.LayoutParameters as LinearLayout.LayoutParams;

            cp.Weight = 0;
            cp.Height = Context.GetPxValue(50);

            view.LayoutParameters = cp;
        }
    }
}
