/*
 * Scan-overview screen of the pairing flow: it reuses the permission-request layout, binds the
 * main image to the HiCloseToMobileImage icon, and drives the spinner from the view model's
 * IsScanning flag, which both shows the spinner and starts its animation.
 */
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.entryflow.PairingFlowScanOverviewFragment")]
    public class PairingFlowScanOverviewFragment : EntryFlowBaseFragment<PairingFlowScanOverviewViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.pairing_entry_flow_permissions_request_fragment;

        protected override void OnCreate(View view)
        {
            base.OnCreate(view);

            var set = this.CreateBindingSet<PairingFlowScanOverviewFragment, PairingFlowScanOverviewViewModel>();
            set.Bind(imageControl).For("ImageSrc").To(vm => vm.HiCloseToMobileImage.IconName);
            // Reassigned before Apply, so when the IsScanning binding fires the ShowAnimation
            // setter, that setter reads the drawable of this same control.
            spinnerControl = CreateSpinnerControl(set);
            set.Apply();
        }

        private ImageControl CreateSpinnerControl(MvxFluentBindingDescriptionSet<PairingFlowScanOverviewFragment, PairingFlowScanOverviewViewModel> set)
        {
            var spinnerControl = view.FindViewById<ImageControl>(Resource.Id.spinnerImage);
            set.Bind(spinnerControl).To(vm => vm.SpinnerIcon);
            // Binding to the fragment itself makes every IsScanning change run the ShowAnimation
            // setter, starting or stopping the frame animation.
            set.Bind(this).For(view => view.ShowAnimation).To(vm => vm.IsScanning);
            set.Bind(spinnerControl).For("GNVisible").To(vm => vm.IsScanning);
            return spinnerControl;
        }
    }
}
