/*
 * Permission view for the example view model that adds no bindings of its own and applies only the
 * set from GetBaseBindingSet.
 */
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Areas.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.Droid.BindingContext;

namespace Gandalf.Droid.Areas.EntryFlow
{
    public class ExamplePermissionView : BasePermissionView<ExamplePermissionViewModel>
    {  
        public override void InitializeBindings()
        {
            var bindingSet = GetBaseBindingSet();

            bindingSet.Apply();
        }
    }
}
