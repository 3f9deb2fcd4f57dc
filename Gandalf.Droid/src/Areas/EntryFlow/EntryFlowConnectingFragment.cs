/*
 * Shows the connecting step of the entry flow. The base class inflates the layout, and OnCreate
 * then finds a connection status control, a progress bar and a progress label. It binds them to
 * EntryFlowConnectingViewModel, so the status colour, progress value and progress text follow that
 * view model's properties.
 */
using System;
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
    /// <summary>
    /// The fragment is shown inside the content_frame container of the view that hosts
    /// EntryFlowViewModel.
    /// </summary>
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.entryflow.EntryFlowConnectingFragment")]
    public class EntryFlowConnectingFragment : EntryFlowBaseFragment<EntryFlowConnectingViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.EntryFlowConnecting;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            // Binding setup runs right after inflation, so the lookups in OnCreate search the
            // freshly inflated view passed in here.
            OnCreate(view);

            return view;
        }

        protected override void OnCreate(View view)
        {
            base.OnCreate(view);
            var bindingSet = this.CreateBindingSet<EntryFlowConnectingFragment, EntryFlowConnectingViewModel>();

            var connectionStatusControl = view.FindViewById<ConnectionStatusControl>(Resource.Id.EntryFlow_Connection_ConnectionStatus);
            ProgressBar progressBar = view.FindViewById<ProgressBar>(Resource.Id.EntryFlow_Connection_ProgressBar);
            LabelControl progressTextControl = view.FindViewById<LabelControl>(Resource.Id.EntryFlow_Connection_ProgressText);

            // The status control gets two bindings. BackgroundColor follows LabelBackgroundColor,
            // and the default binding hands the control the whole view model, so it reads the
            // status members it needs itself.
            bindingSet.Bind(connectionStatusControl).For("BackgroundColor").To(vm => vm.LabelBackgroundColor);
            bindingSet.Bind(connectionStatusControl).To(vm => vm);
            bindingSet.Bind(progressBar).For(ctrl => ctrl.Progress).To(vm => vm.Progressbar);
            bindingSet.Bind(progressTextControl).To(vm => vm.ProgressTextLabelModel);

            // The bindings described above take effect only when Apply is called, so it must stay
            // after the last Bind.
            bindingSet.Apply();
        }
    }
}
