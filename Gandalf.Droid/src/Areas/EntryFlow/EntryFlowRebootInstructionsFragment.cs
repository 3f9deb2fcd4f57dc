/*
 * Shows the entry flow's reboot instructions in the entry-flow host's nested frame. It binds the
 * inherited image control to the found-image icon and adds a spinner; both the spinner's
 * visibility and the fragment's ShowAnimation follow ShowSpinner.
 */
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.NestedFrameLayout, true)]
    [Register("gandalf.droid.areas.entryflow.EntryFlowRebootInstructionsFragment")]
    public class EntryFlowRebootInstructionsFragment : EntryFlowBaseFragment<EntryFlowRebootInstructionsViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.fragment_entryFlowRebootInstructions;

        protected override void OnCreate(View view)
        {
            base.OnCreate(view);

            var bindingSet = this.CreateBindingSet<EntryFlowRebootInstructionsFragment, EntryFlowRebootInstructionsViewModel>();

            bindingSet.Bind(imageControl).For("ImageSrc").To(vm => vm.HiFoundImage.IconName);

            // CreateSpinnerControl only adds bindings to this set, so one Apply covers them; the
            // returned spinner is kept in spinnerControl.
            spinnerControl = CreateSpinnerControl(bindingSet);
            bindingSet.Apply();
        }

        private ImageControl CreateSpinnerControl(MvxFluentBindingDescriptionSet<EntryFlowRebootInstructionsFragment, EntryFlowRebootInstructionsViewModel> set)
        {
            var spinner = view.FindViewById<ImageControl>(Resource.Id.spinner);
            set.Bind(spinner).To(vm => vm.SpinnerIcon);
            // The fragment itself is the binding target here, so ShowSpinner also switches its
            // ShowAnimation property.
            set.Bind(this).For(view => view.ShowAnimation).To(vm => vm.ShowSpinner);
            set.Bind(spinner).For("GNVisible").To(vm => vm.ShowSpinner);
            return spinner;
        }
    }
}
