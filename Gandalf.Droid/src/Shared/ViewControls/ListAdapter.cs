/*
 * Builds list rows through MvxAdapter's usual binding. Each row view is then handed to an
 * ITemplatedViewBuilder together with its item.
 */
using Android.Content;
using Android.Views;
using Gandalf.Droid.Shared.Base;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;

namespace Gandalf.Droid.Shared.ViewControls
{
    public class ListAdapter : MvxAdapter
    {
        private readonly ITemplatedViewBuilder templatedViewBuilder;
    
        public ListAdapter(Context context, IMvxAndroidBindingContext bindingContext, ITemplatedViewBuilder templatedViewBuilder)
            : base(context, bindingContext)
        {
            this.templatedViewBuilder = templatedViewBuilder;
        }

        protected override View GetBindableView(View convertView, object source, ViewGroup parent, int templateId)
        {
            var view = base.GetBindableView(convertView, source, parent, templateId);

            // Runs for both new and recycled rows, so a reused view is prepared again for its new
            // item.
            templatedViewBuilder.PrepareTemplatedView(view, source);

            return view;
        }
    }
}
