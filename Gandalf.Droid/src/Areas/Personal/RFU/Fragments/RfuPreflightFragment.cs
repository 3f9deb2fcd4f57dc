/*
 * Shows the RFU preflight screen, where a progress indicator gives way to an error panel when the
 * view model reports a general or Bluetooth error. Bindings set up in OnViewCreated feed the two
 * bool properties, and each change runs AnimateViews. AnimateViews gets a constraint layout for
 * the panel from GetErrorView, then animates the panel in or out while the progress indicator
 * fades the opposite way. OnCreateView must run first, because it finds the views and builds both
 * constraint sets that this path uses.
 */
using Android.Bluetooth;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Views;
using Android.Views.Animations;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.RFU;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;

namespace Gandalf.Droid.Areas.Personal.RFU.Fragments
{
    /// <summary>
    /// The fragment is registered for both the resume and the launch view models, and each places
    /// it in the same rfulaunchfragment_parent container.
    /// </summary>
    [MvxFragment(typeof(RfuResumeViewModel), Resource.Id.rfulaunchfragment_parent, true)]
    [MvxFragment(typeof(RfuLaunchViewModel), Resource.Id.rfulaunchfragment_parent, true)]
    [Register("gandalf.droid.areas.personal.rfu.fragments.RfuPreflightFragment")]
    public class RfuPreflightFragment : RosFragment<RfuPreflightViewModel>
    {
        bool _showBleError;
        bool _showGeneralError;
        GNIndeterminateProgress _progress;
        View _turnOnBleButton;
        ConstraintLayout _errorView;
        ConstraintSet _generalErrorConstraintSet;
        ConstraintSet _bleErrorConstraintSet;

        /// <summary>
        /// Scale the error panel rests at while hidden; AnimateErrorIn grows it from here to 1.
        /// </summary>
        const float DefaultEndScale = 0.8f;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.rfupreflight, container, false);
            view.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            _progress = view.FindViewById<GNIndeterminateProgress>(Resource.Id.rfupreflight_progress);
            _errorView = view.FindViewById<ConstraintLayout>(Resource.Id.rfupreflight_error);
            // The panel starts in the same hidden state that AnimateErrorOut leaves behind (scale
            // 0.8, transparent), so the first reveal grows and fades in from it.
            _errorView.ScaleX = _errorView.ScaleY = DefaultEndScale;
            _errorView.Alpha = 0;
            _turnOnBleButton = view.FindViewById<View>(Resource.Id.rfupreflight_bleerror_turnonbluetoothbuttoncontainer);
            _turnOnBleButton.Click += (sender, e) => TurnOnBluetooth();

            // Snapshot of the panel's constraints as inflated. GetErrorView reapplies it for a
            // general error, because applying the BLE set overwrites the live constraints.
            _generalErrorConstraintSet = new ConstraintSet();
            _generalErrorConstraintSet.Clone(_errorView);

            _bleErrorConstraintSet = new ConstraintSet();
            // The BLE arrangement is read from a separate layout resource rather than from the
            // live view.
            _bleErrorConstraintSet.Clone(Context, Resource.Layout.rfupreflight_errorbottomconstraints);

            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Bindings are applied only after OnCreateView has stored the views, because every
            // property change animates _errorView and _progress.
            var set = this.CreateBindingSet<RfuPreflightFragment, RfuPreflightViewModel>();
            set.Bind().For(t => t.ShowGeneralError).To(vm => vm.ErrorReadyCheck.ShowGeneralError);
            set.Bind().For(t => t.ShowBleError).To(vm => vm.ErrorReadyCheck.ShowBleError);
            set.Apply();
        }

        void TurnOnBluetooth()
        {
            BluetoothAdapter.DefaultAdapter.Enable();
        }

        View GetErrorView()
        {
            // A general error wins when both flags are true. With neither set, the last applied
            // constraints stay in place while the panel fades out.
            if (ShowGeneralError)
            {
                _generalErrorConstraintSet.ApplyTo(_errorView);
            }
            else if (ShowBleError)
            {
                _bleErrorConstraintSet.ApplyTo(_errorView);
            }
            
            return _errorView;
        }

        void AnimateViews()
        {         
            var errorView = GetErrorView();

            if (ShowGeneralError || ShowBleError)
            {
                AnimateErrorIn(errorView);
            }
            else
            {
                AnimateErrorOut(errorView);
            }
        }

        void AnimateErrorIn(View errorView)
        {
            errorView.ClearAnimation();
            _progress.ClearAnimation();
            // The panel grows from 0.8 to 1 over 250 ms with overshoot tension 2 and gives haptic
            // feedback at the end. View may be null by then if the fragment's view is gone, hence
            // the null-conditional.
            errorView.Animate().Alpha(1).ScaleX(1).ScaleY(1)
                     .SetDuration(250)
                     .SetInterpolator(new OvershootInterpolator(2))
                     .WithEndAction(new Java.Lang.Runnable(() => View?.PerformHapticFeedback(FeedbackConstants.VirtualKey, FeedbackFlags.IgnoreViewSetting)));
            _progress.Animate().Alpha(0).SetDuration(200).SetInterpolator(new AccelerateDecelerateInterpolator());
        }

        void AnimateErrorOut(View errorView)
        {
            if (errorView != null)
            {
                errorView.ClearAnimation();
                errorView.Animate().Alpha(0).ScaleX(DefaultEndScale).ScaleY(DefaultEndScale).SetDuration(200).SetInterpolator(new AccelerateDecelerateInterpolator());
            }

            _progress.ClearAnimation();
            _progress.Animate().Alpha(1).SetDuration(200).SetInterpolator(new AccelerateDecelerateInterpolator());
        }

        public bool ShowBleError
        {
            get => _showBleError;
            // SetProperty receives AnimateViews as its callback, which keeps the panel in step
            // with values set through this property.
            set => this.SetProperty(ref _showBleError, value, obj => AnimateViews());
        }

        public bool ShowGeneralError
        {
            get => _showGeneralError;
            set => this.SetProperty(ref _showGeneralError, value, obj => AnimateViews());
        }
    }
}
