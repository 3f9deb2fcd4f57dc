/*
 * Sets up an MvvmCross list that shows one item template per row and allows one item to be
 * selected at a time. Initialize must run before NotifyChanged, because NotifyChanged depends on
 * the ListAdapter it installs.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.ViewControls
{
    [Register("gandalf/droid/shared/viewcontrols/ListControl")]
    public class ListControl : MvxListView
    {
        public ListControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public void Initialize(ITemplatedViewBuilder templatedViewBuilder, int itemTemplateLayoutId)
        {
            ItemTemplateId = itemTemplateLayoutId;

            var bindingContext = this.GetAndroidBindingContext();
            // The adapter shares the hosting activity's binding context, so row bindings resolve
            // against that activity's bindings.
            Adapter = new ListAdapter(this.Context, bindingContext, templatedViewBuilder);
            ChoiceMode = ChoiceMode.Single;
        }

        public void NotifyChanged()
        {
            ((ListAdapter) Adapter).NotifyDataSetChanged();
        }

        private IMvxAndroidBindingContext GetAndroidBindingContext()
        {
            // The view's Context must be a GNBaseActivity, or this cast throws an
            // InvalidCastException.
            var activity = (GNBaseActivity)this.Context;
            return (IMvxAndroidBindingContext)activity.BindingContext;
        }
    }
}
