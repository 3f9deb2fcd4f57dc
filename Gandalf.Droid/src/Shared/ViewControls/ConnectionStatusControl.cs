/*
 * Binds a two-icon layout to the entry flow's connection progress: the base class is handed the
 * layout id, OnInitializeControl finds the left and right icons in it, and OnPrepareControl binds
 * each icon through ConnectionViewModel to that side's progress view model.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Gandalf.ViewModels.EntryFlow;
using MvvmCross.Binding.BindingContext;

namespace Gandalf.Droid.Shared.ViewControls
{
    /// <summary>
    /// The two hearing instruments of a connection in progress: each side's instrument icon, shown
    /// while that side takes part, follows the side's connection state.
    /// </summary>
    [Register("gandalf/droid/shared/viewcontrols/ConnectionStatusControl")]
    public class ConnectionStatusControl : ControlBase<ConnectionStatusControl, EntryFlowProgressBaseViewModel>
    {
        /// <summary>
        /// Set in OnInitializeControl; the bindings below use these fields, so the icons must be
        /// found before the binding set is prepared.
        /// </summary>
        private ImageControl _leftIcon;
        private ImageControl _rightIcon;

        public ConnectionStatusControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override int ResourceLayoutId => Resource.Layout.control_connection_status;

        protected override void OnInitializeControl()
        {
            _leftIcon = FindViewById<ImageControl>(Resource.Id.connection_status_left_hi_icon);
            _rightIcon = FindViewById<ImageControl>(Resource.Id.connection_status_right_hi_icon);
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<ConnectionStatusControl, EntryFlowProgressBaseViewModel> set)
        {
            // Without For, this binding targets ImageControl's default property and feeds it the
            // side's icon model; the Visible binding is separate, so hiding an icon does not clear
            // its model.
            set.Bind(_leftIcon).To(vm => vm.ConnectionViewModel.LeftDeviceProgressViewModel.HearingAidIconModel);
            set.Bind(_leftIcon).For("Visible").To(vm => vm.ConnectionViewModel.LeftDeviceProgressViewModel.Visible);
            set.Bind(_rightIcon).To(vm => vm.ConnectionViewModel.RightDeviceProgressViewModel.HearingAidIconModel);
            set.Bind(_rightIcon).For("Visible").To(vm => vm.ConnectionViewModel.RightDeviceProgressViewModel.Visible);
        }
    }
}
