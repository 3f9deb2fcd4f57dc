/*
 * Shows the preparation step of the entry flow: a title and greeting, a connection status control,
 * and a three-item checklist whose rows each pair an indicator image with a label. OnCreateView
 * inflates the layout through the base class and passes the inflated view to OnCreate, which finds
 * the controls and binds them to EntryFlowPrepareViewModel. Each checklist image follows the
 * RadioButtonImageModel of a nested view model for Bluetooth, phone charge or hearing instruments,
 * so a row's indicator changes with that nested model.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using Gandalf.Droid.Shared.Base;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Platform;
using UI = Gandalf.Droid.Shared.ViewControls;

namespace Gandalf.Droid.Areas.EntryFlow
{
    [MvxFragment(typeof(EntryFlowViewModel), Resource.Id.content_frame, true)]
    [Register("gandalf.droid.areas.entryflow.EntryFlowPrepareFragment")]
    public class EntryFlowPrepareFragment : BaseFragment<EntryFlowPrepareViewModel>
    {
        protected override int ResourceLayoutId => Resource.Layout.EntryFlowPrepare;

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            OnCreate(view);

            return view;
        }

        /// <summary>
        /// This fragment derives from BaseFragment rather than EntryFlowBaseFragment. So OnCreate
        /// is a plain public method, not an override, and it calls no base implementation.
        /// </summary>
        public void OnCreate(Android.Views.View view)
        {
            var bindingSet = this.CreateBindingSet<EntryFlowPrepareFragment, EntryFlowPrepareViewModel>();

            var titleControl = view.FindViewById<UI::DisplayControl>(Resource.Id.Prepare_DisplayControl_Title);
            var checkListHeading = view.FindViewById<UI::DisplayControl>(Resource.Id.Prepare_DisplayControl_CheckListHeading);

            // DisplayControl exposes separate Title and Text child controls. Each is bound to its
            // own label model instead of the DisplayControl being bound as a whole.
            bindingSet.Bind(titleControl.Title).To(vm => vm.TitleLabelModel);
            bindingSet.Bind(titleControl.Text).To(vm => vm.GreetingLabelModel);

            var connectionStatusControl = view.FindViewById<UI::ConnectionStatusControl>(Resource.Id.Prepare_ConnectionStatusControl);
            bindingSet.Bind(connectionStatusControl).To(vm => vm);

            bindingSet.Bind(checkListHeading.Title).To(vm => vm.CheckListTitleLabelModel);

            // The row ids follow the order of the rows in the layout. The label model for each row
            // is picked explicitly in the bindings below, so on-screen order comes from the layout
            // while the text comes from these bindings.
            var bluetoothStatus = view.FindViewById<UI::IndicatorLabelControl>(Resource.Id.CheckList_IndicatorLabelControl_Item1);
            var chargeStatus = view.FindViewById<UI::IndicatorLabelControl>(Resource.Id.CheckList_IndicatorLabelControl_Item2);
            var hearingInstruments = view.FindViewById<UI::IndicatorLabelControl>(Resource.Id.CheckList_IndicatorLabelControl_Item3);

            bindingSet.Bind(bluetoothStatus.Image).To(vm => vm.BluetoothEnabledViewModel.RadioButtonImageModel);
            bindingSet.Bind(bluetoothStatus.Title).To(vm => vm.CheckListItem1LabelModel);

            bindingSet.Bind(chargeStatus.Image).To(vm => vm.MobileChargeStatusViewModel.RadioButtonImageModel);
            bindingSet.Bind(chargeStatus.Title).To(vm => vm.CheckListItem3LabelModel);

            bindingSet.Bind(hearingInstruments.Image).To(vm => vm.HearingInstrumentsViewModel.RadioButtonImageModel);
            bindingSet.Bind(hearingInstruments.Title).To(vm => vm.CheckListItem2LabelModel);

            bindingSet.Apply();
        }
    }
}
