/*
 * Shows the done step of the entry flow inside the entry-flow host's nested frame. After the base
 * fragment inflates the layout, OnCreate looks up the title, screen title, progress bar and
 * connection status controls and binds them to the view model in one binding set.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.NestedFrameLayout, addToBackStack: true)]
    [Register("gandalf.droid.areas.entryflow.EntryFlowDoneFragment")]
    public class EntryFlowDoneFragment : BaseFragment<EntryFlowDoneViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.fragment_genericProgressFlow_done;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // Called only after the base has produced the view, since the lookups below search
            // inside it; this is a plain method taking a View, not the Android lifecycle OnCreate.
            OnCreate(view);

            return view;
        }

        public void OnCreate(View view)
        {
            var bindingSet = this.CreateBindingSet<EntryFlowDoneFragment, EntryFlowDoneViewModel>();

            var displayControl = view.FindViewById<DisplayControl>(Resource.Id.filterAdjust);
            var screenTitle = view.FindViewById<LabelControl>(Resource.Id.screenTitle);
            var progressBar = view.FindViewById<ProgressBar>(Resource.Id.genericProgressBar);
            var connectionStatusControl = view.FindViewById<ConnectionStatusControl>(Resource.Id.connectionStatus);

            bindingSet.Bind(displayControl.Title).To(vm => vm.TitleLabelModel);
            // Binds the control to the whole view model rather than to one property.
            bindingSet.Bind(connectionStatusControl).To(vm => vm);

            bindingSet.Bind(progressBar).For(ctrl => ctrl.Progress).To(vm => vm.Progressbar);
            bindingSet.Bind(progressBar).For("GNVisible").To(vm => vm.ConnectionViewModel.DisplayProgress);
            bindingSet.Bind(screenTitle).To(vm => vm.ProgressTextLabelModel);

            // Nothing takes effect until Apply, so it must follow every Bind call.
            bindingSet.Apply();
        }
    }
}
