/*
 * Shows a bottom-sheet dialog that cannot be cancelled and reports connection progress for the
 * left side, the right side, or both. OnCreateView resets the view model's watchdog and subscribes
 * to its timeout so the dialog dismisses itself. It then binds each shown side to a progress bar,
 * an icon and this fragment's own progress and idle-status properties, whose setters redraw that
 * side's icon. OnStart sizes the window to 70% of the screen width and removes dimming. OnStop
 * stops the watchdog and clears the view model, so a later resume dismisses the dialog.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Gandalf.Droid.Extensions;
using Gandalf.ViewModels.Common.Reconnect;
using Gandalf.Droid.Shared.ViewControls;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using Model;
using Gandalf.Droid.Cross.Converters;

namespace Gandalf.Droid.Shared.Dialogs.ConnectionStatusDialogFragment
{
    [Register("gandalf.droid.shared.dialogs.ConnectionStatusDialogFragment")]
    public class ConnectionStatusDialogFragment : MvxDialogFragment<ConnectionStatusViewModel>
    { 
        #region Members
        private ImageControl leftHiIcon;
        private ImageControl rightHiIcon;
        private ProgressBar leftProgress;
        private ProgressBar rightProgress;
        /// <summary>
        /// These cache the last bound values per side. A change to either value of a side redraws
        /// that side's icon from its cached progress value.
        /// </summary>
        private double progressValueLeft;
        private double progressValueRight;
        private ConnectionManagerDiscoverIdleStatus progressIdleStatusLeft;
        private ConnectionManagerDiscoverIdleStatus progressIdleStatusRight;
        #endregion

        #region Activity Implementation
        /// <summary>
        /// Back presses and touches outside are both ignored, so the dialog closes only when
        /// Dismiss is called from code, for example on a watchdog timeout.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            var dialog = new BottomSheetDialog(Context);
            dialog.SetCancelable(false);
            dialog.SetCanceledOnTouchOutside(false);
            return dialog;
        }

        public override void OnResume()
        {
            base.OnResume();

            // No view model is present after OnStop has cleared it or when OnCreateView returned
            // early, and the dialog cannot be shown without one.
            if (ViewModel == null)
            {
                Dismiss();
            }
        }
        #endregion

        #region Fragment Implementation
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The binding context must exist before BindingInflate can attach bindings to the
            // inflated layout.
            base.EnsureBindingContextSet(savedInstanceState);

            // A transparent window background leaves only the layout's own drawing visible.
            Dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            var view = this.BindingInflate(Resource.Layout.connection_status_dialog, container);

            leftHiIcon = view.FindViewById<ImageControl>(Resource.Id.leftHiIcon);
            rightHiIcon = view.FindViewById<ImageControl>(Resource.Id.rightHiIcon);
            leftProgress = view.FindViewById<ProgressBar>(Resource.Id.progressBarLeft);
            rightProgress = view.FindViewById<ProgressBar>(Resource.Id.progressBarRight);

            // Returns no view when there is no view model. OnResume then dismisses the dialog.
            if (ViewModel == null)
            {
                return null;
            }

            // The watchdog is reset before the timeout handler is attached.
            ViewModel.ConnectionWatchDogReset();
            ViewModel.WatchDogTimerTimedOut += WatchDogTimerTimedOut;

            var set = this.CreateBindingSet<ConnectionStatusDialogFragment, ConnectionStatusViewModel>();
            ((ViewGroup)leftHiIcon.Parent).Visibility = ViewModel.ShowLeft ? ViewStates.Visible : ViewStates.Gone;
            if (ViewModel.ShowLeft)
            {
                ViewModel.LeftModel.ProgressSide = HearingInstrumentSide.Left;
                // The converter turns the view model's double progress into the int that
                // ProgressBar.Progress needs.
                set.Bind(leftProgress).For(v => v.Progress).To(m => m.LeftModel.ProgressValue).SetValueConverter(typeof(DoubleProgressToIntValueConverter));
                set.Bind(leftHiIcon).To(m => m.LeftModel.Icon);
                // Binding to the fragment itself routes view model changes through the property
                // setters below, which redraw the icon.
                set.Bind(this).For(s => s.ProgressIdleStatusLeft).To(m => m.LeftModel.ProgressIdleStatus);
                set.Bind(this).For(s => s.ProgressValueLeft).To(m => m.LeftModel.ProgressValue);
            }
            ((ViewGroup)rightHiIcon.Parent).Visibility = ViewModel.ShowRight ? ViewStates.Visible : ViewStates.Gone;
            if (ViewModel.ShowRight)
            {
                ViewModel.RightModel.ProgressSide = HearingInstrumentSide.Right;
                set.Bind(rightProgress).For(v => v.Progress).To(m => m.RightModel.ProgressValue).SetValueConverter(typeof(DoubleProgressToIntValueConverter));
                set.Bind(rightHiIcon).To(m => m.RightModel.Icon);
                set.Bind(this).For(s => s.ProgressIdleStatusRight).To(m => m.RightModel.ProgressIdleStatus);
                set.Bind(this).For(s => s.ProgressValueRight).To(m => m.RightModel.ProgressValue);
            }

            // Applying the set pushes the current values, so each shown side's icon is drawn once
            // right away.
            set.Apply();

            return view;
        }
        #endregion

        #region Properties
        public double ProgressValueLeft
        {
            get { return progressValueLeft; }
            set
            {
                progressValueLeft = value;
                UpdateIcon(leftHiIcon, progressValueLeft, false);
            }
        }
        public double ProgressValueRight
        {
            get { return progressValueRight; }
            set
            {
                progressValueRight = value;
                UpdateIcon(rightHiIcon, progressValueRight, true);
            }
        }
        public ConnectionManagerDiscoverIdleStatus ProgressIdleStatusLeft
        {
            get { return progressIdleStatusLeft; }
            set
            {
                progressIdleStatusLeft = value;
                UpdateIcon(leftHiIcon, progressValueLeft, false);
            }
        }
        public ConnectionManagerDiscoverIdleStatus ProgressIdleStatusRight
        {
            get { return progressIdleStatusRight; }
            set
            {
                progressIdleStatusRight = value;
                UpdateIcon(rightHiIcon, progressValueRight, true);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Progress of 1 or more shows the connected icon with the success tint. Values below
        /// float.Epsilon, such as 0 or a negative value, show the not-connected outline. Anything
        /// in between, such as 0.4 on the right side, shows Rhi_outline, or Lhi_outline on the
        /// left, with the element tint.
        /// </summary>
        private void UpdateIcon(ImageControl Icon, double progressValue, bool isRight)
        {
            if (progressValue >= 1)
            {
                Icon.SetImageResource(Resource.Drawable.cyvezo_remote_connected);
                Icon.TintImage(SharedThemeManager.LightTheme.Success.ToDroidColor());
            }
            else if (progressValue < float.Epsilon)
            {
                Icon.SetImageResource(Resource.Drawable.cyvezo_remote_notconnected_outline);
                Icon.TintImage(SharedThemeManager.LightTheme.Element.ToDroidColor());
            }
            else
            {
                Icon.SetImageResource(isRight ? Resource.Drawable.Rhi_outline : Resource.Drawable.Lhi_outline);
                Icon.TintImage(SharedThemeManager.LightTheme.Element.ToDroidColor());
            }
        }
        private void WatchDogTimerTimedOut(object sender, EventArgs e)
        {
            Dismiss();
        }
        public override void OnStart()
        {
            base.OnStart();

            RemoveDimAroundDialog();

            DisplayMetrics dm = new DisplayMetrics();
            Activity.WindowManager.DefaultDisplay.GetMetrics(dm);

            // A display 1080 pixels wide gives a dialog 756 pixels wide, while the height stays at
            // MatchParent.
            int width = (int)(dm.WidthPixels * 0.7f);

            Dialog.Window.SetLayout(width, WindowManagerLayoutParams.MatchParent);
            Cancelable = false;
        }
        public override void OnStop()
        {
            // The watchdog is stopped before the base stop runs. Clearing the view model
            // afterwards makes OnResume dismiss the dialog if it is shown again.
            ViewModel?.ConnectionWatchDogStop();
            base.OnStop();
            ViewModel = null;
        }
        public void CloseDialog()
        {
            Dismiss();
        }

        /// <summary>
        /// The handler is detached only while a view model is still held.
        /// </summary>
        public override void OnDismiss(IDialogInterface dialog)
        {
            if (ViewModel != null)
            {
                ViewModel.WatchDogTimerTimedOut -= WatchDogTimerTimedOut;
            }
            base.OnDismiss(dialog);
        }

        public override void OnDestroy()
        {
            ViewModel?.Dispose();
            base.OnDestroy();
        }
        private void RemoveDimAroundDialog()
        {
            if (Dialog != null)
            {
                var window = Dialog.Window;
                var attributes = window.Attributes;
                attributes.DimAmount = 0;
                // DimAmount 0 removes the shade behind the dialog. With NotTouchable and
                // NotTouchModal set, the dialog window takes no touches and touches reach the
                // windows behind it.
                attributes.Flags |= WindowManagerFlags.DimBehind | WindowManagerFlags.NotTouchable | WindowManagerFlags.NotTouchModal;
                window.Attributes = attributes;
            }
        }
        #endregion
    }
}
