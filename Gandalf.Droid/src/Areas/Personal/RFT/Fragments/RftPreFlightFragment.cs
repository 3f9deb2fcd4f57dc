/*
 * Shows the pre-flight checklist and switches between a progress indicator and an animated error
 * card with two arrangements, one for a general error and one for Bluetooth being off.
 * OnCreateView inflates the layout, hides the card (transparent, scaled to 0.8), wires the
 * Bluetooth button and captures two ConstraintSets: one cloned from the card as inflated, one from
 * the Bluetooth-error layout. OnViewCreated binds the two flags to the view model's
 * ErrorReadyCheck. Each flag change runs AnimateViews, which applies the matching set and then
 * either pops the card in over a fading progress bar or shrinks it out and brings the progress
 * back.
 */
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Views;
using Gandalf;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Base;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.ROS.InstallRfx;
using Graphics = Android.Graphics.Color;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform.WeakSubscription;

using MvvmCross.Binding.Droid.BindingContext;
using Android.Bluetooth.LE;
using Android.OS;
using Android.Animation;
using Android.Views.Animations;

namespace Gandalf.Droid.Areas.Personal.RFT.Fragments
{
    using ViewModels.Droid;

    [MvxFragment(typeof(DroidActivityViewModel),
        Resource.Id.content_frame,
        true)]
    [Register("RftPreFlightFragment")]
    public class RftPreFlightFragment : RosFragment<RftPreFlightViewModel>
    {
		#region Fields
		private bool _showBleError;
		private bool _showGeneralError;
        private GNIndeterminateProgress _progress;
        private View _turnOnBleButton;
        private ConstraintLayout _errorView;
        private ConstraintSet _generalErrorConstraintSet;
        private ConstraintSet _bleErrorConstraintSet;
        #endregion
        #region Constant

        /// <summary>
        /// The scale the error card rests at while hidden: animating out returns to it, and
        /// animating in grows from it to 1.
        /// </summary>
        private const float DefaultEndScale = 0.8f;
        #endregion
        #region Overrides

        public override View OnCreateView(
            LayoutInflater inflater,
            ViewGroup container,
            Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var ignored = this.BindingInflate(
                    Resource.Layout.RftPreFlightCheckListView,
                    container,
                    false);
            ignored.SetBackgroundColor(SharedThemeManager.LightTheme.Background.ToDroidColor());
            _progress = ignored.FindViewById<GNIndeterminateProgress>(Resource.Id.rft_preflight_checklist_progress);
            _errorView = ignored.FindViewById<ConstraintLayout>(Resource.Id.rft_preflight_checklist_error_view);
			// Starting transparent and shrunk matches the state AnimateErrorOut leaves behind, so
			// the first AnimateErrorIn grows from the same point as later ones.
			_errorView.ScaleX = _errorView.ScaleY = DefaultEndScale;
            _errorView.Alpha = 0;
            _turnOnBleButton = ignored.FindViewById<View>(Resource.Id.rft_turn_on_ble_button);
            _turnOnBleButton.Click += (sender, e) => TurnOnBluetooth();

            _generalErrorConstraintSet = new ConstraintSet();
            // This clone is taken before any ApplyTo call, so it captures the general-error
            // arrangement as inflated. Cloning later would capture whichever arrangement was
            // applied last.
            _generalErrorConstraintSet.Clone(_errorView);
            _bleErrorConstraintSet = new ConstraintSet();
            _bleErrorConstraintSet.Clone(Context, Resource.Layout.RftPreFlightCheckListBleErrorView);
            return ignored;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // The flags bind to this fragment's own properties rather than to views, so their
            // setters run AnimateViews whenever the view model's error state changes.
            var set = this.CreateBindingSet<RftPreFlightFragment, RftPreFlightViewModel>();
            set.Bind().For(v => v.ShowGeneralError).To(vm => vm.ErrorReadyCheck.ShowGeneralError);
            set.Bind().For(v => v.ShowBleError).To(vm => vm.ErrorReadyCheck.ShowBleError);
            set.Apply();

        }
        #endregion

        #region Properties
        public bool ShowBleError
        {
            get => _showBleError;
            set => this.SetProperty(
                ref _showBleError,
                value,
                (_ => AnimateViews()));
        }

        public bool ShowGeneralError
        {
            get =>
                _showGeneralError;
            set =>
                this.SetProperty(
                    ref _showGeneralError,
                    value,
                    _ => AnimateViews());
        }

		#endregion

		private void TurnOnBluetooth()
		{
            BluetoothAdapter.DefaultAdapter.Enable();
		}

		private View GetErrorView()
        {
            // The general error wins when both flags are set. When neither is set, no constraint
            // set is applied and the card keeps its last arrangement while it animates out.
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

        private void AnimateViews()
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
        #region Animation
        private void AnimateErrorIn(View errorView) 
        {
            errorView.ClearAnimation();
            _progress.ClearAnimation();
            // Clearing first stops any running animation. The card then fades in and overshoots
            // slightly past full size (tension 2.0) over 250 ms, and a haptic tick fires on the
            // fragment's view only if that view still exists.
            errorView.Animate()
                     .Alpha(1)
                     .ScaleX(1)
                     .ScaleY(1)
                     .SetDuration(250)
                     .SetInterpolator(new OvershootInterpolator(2.0f))
                     .WithEndAction(new Java.Lang.Runnable(() =>
                     {
                         this.View?.PerformHapticFeedback(FeedbackConstants.VirtualKey, FeedbackFlags.IgnoreViewSetting);
                     }));

            _progress.Animate()
                     .Alpha(0)
                     .SetDuration(200)
                     .SetInterpolator(new AccelerateDecelerateInterpolator());
        }

        private void AnimateErrorOut(View errorView)
        {
            if (errorView != null)
            {
                errorView.ClearAnimation();
                errorView.Animate()
                         .Alpha(0)
                         .ScaleX(DefaultEndScale)
                         .ScaleY(DefaultEndScale)
                         .SetDuration(200)
                         .SetInterpolator(new AccelerateDecelerateInterpolator());
            }
            // The progress bar fades back to fully opaque over 200 ms, while the card fades to 0
            // and shrinks back to 0.8 over the same time.
            _progress.ClearAnimation();
            _progress.Animate()
                     .Alpha(1)
                     .SetDuration(200)
                     .SetInterpolator(new AccelerateDecelerateInterpolator());
        }

		#endregion
	}
}
