/*
 * Compatibility screen of the entry flow: it supplies its own layout, keeps every binding from the
 * base hook, and also shows the view model's CompatabilityImage icon in the shared image control.
 */
using Android.Runtime;
using Android.Views;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.entryflow.EntryFlowCompatibilityFragment")]
    public class EntryFlowCompatibilityFragment : EntryFlowBaseFragment<EntryFlowCompatabilityViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.compatibility_entry_flow_fragment;

        protected override void OnCreate(View view)
        {
            // Runs the shared bindings first, so this set only adds the image binding on top of
            // them.
            base.OnCreate(view);

            var set = this.CreateBindingSet<EntryFlowCompatibilityFragment, EntryFlowCompatabilityViewModel>();
            set.Bind(imageControl).For("ImageSrc").To(vm => vm.CompatabilityImage.IconName);
            set.Apply();
        }
    }
}
