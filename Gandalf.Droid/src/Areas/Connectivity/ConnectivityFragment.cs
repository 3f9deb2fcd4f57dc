/*
 * Shows the connection and battery state of left and right hearing devices and of one or two
 * streamers, and switches to a turn-on-Bluetooth or no-pairing screen when needed. SetupView
 * inflates both streamer layouts and binds most widgets declaratively to ConnectivityViewModel.
 * Two event-driven passes, ShowHiConnection then ShowBatteryStatus, set the rest of the state by
 * hand; they run on view creation, on start, and whenever the view model raises
 * ConnectivityUpdated or DemoModeUpdated. Subscriptions are added in OnStart and removed in
 * OnStop, and the view model is disposed in OnDestroy.
 */
using System;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.Constraints;
using Android.Support.Design.Widget;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Gandalf.Classes;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.ViewControls;
using Gandalf.Droid.Shared.ViewControls.Connectivity;
using Gandalf.Droid.Utils;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Microsoft.Extensions.Logging;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Droid.Shared.Attributes;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platform;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core.ViewModels;
using Android.Views.InputMethods;
using Android.Support.Percent;
using CyveZo.XPlatform.CloudCommonData;

namespace Gandalf.Droid.Areas.Connectivity
{
    /// <summary>
    /// Hosted inside the main view model's content_fragment container; the bound view model is a
    /// ConnectivityViewModel.
    /// </summary>
    [MvxFragment(typeof(MainViewModel), Resource.Id.content_fragment, true)]
    [Register("gandalf.droid.areas.connectivity.ConnectivityFragment")]
    public class ConnectivityFragment : MvxFragment<ConnectivityViewModel>
    {
        /// <summary>
        /// Roots of the two inflated ViewStubs; ReflectStreamersVisibility shows at most one of
        /// them based on NumberOfStreamers.
        /// </summary>
        private View singleStreamerView;
        private View doubleStreamersView;

        /// <summary>
        /// Per-side alert buttons outside the streamer layouts; ShowHiConnection shows each one
        /// only when that side reports a connection problem.
        /// </summary>
        private AlertAnimButton alertButtonHiLeft;
        private AlertAnimButton alertButtonHiRight;

        /// <summary>
        /// Alert buttons found inside the single-streamer subtree; the double-streamer subtree
        /// reuses the same ids, so these are looked up on singleStreamerView rather than the root.
        /// </summary>
        private AlertAnimButton singleAlertButtonStreamerLeft;
        private AlertAnimButton singleAlertButtonStreamerRight;

        /// <summary>
        /// Center streamer widgets kept as fields and bound in SetupView; shown only through the
        /// OneStreamerItemsVisible binding.
        /// </summary>
        private ImageView centerStreamerIcon;
        private TextView centerStreamerLabel;
        /// <summary>
        /// Assigned and tinted only when the Bluetooth-off branch of ShowHiConnection runs.
        /// </summary>
        private ImageView bluetoothImg;

        /// <summary>
        /// Starts at -1, which matches neither layout, so ReflectStreamersVisibility hides both
        /// streamer views until a real count arrives through the binding.
        /// </summary>
        private int numberOfStreamers = -1;
        public int NumberOfStreamers
        {
            get { return numberOfStreamers; }
            // Bound from the view model's NumberOfStreamers; SetProperty is given
            // ReflectStreamersVisibility as its callback, which needs the stub views that
            // SetupView inflates before the binding is applied.
            set { this.SetProperty(ref numberOfStreamers, value, obj => ReflectStreamersVisibility()); }
        }

        /// <summary>
        /// Used as a one-way trigger from the view model: the getter always returns true, and only
        /// a true value pushed into the setter opens the system Bluetooth settings; false does
        /// nothing.
        /// </summary>
        public bool ShowBluetoothSettings
        {
            get { return true; }
            set
            {
                if (value)
                    OpenBluetoothSettings();
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base call's return value is discarded; the layout is inflated through the
            // MvvmCross binding inflater so the layout's own bindings attach to this fragment's
            // view model.
            base.OnCreateView(inflater, container, savedInstanceState);
            var view = this.BindingInflate(Resource.Layout.fragment_connectivity, null);

            // SetupView must run before the padding update and before any refresh, because it
            // inflates the stubs and fills the fields the later passes use.
            SetupView(view);
            ((MainActivity) Activity).UpdateBottomPadding(view);

            return view;
        }

        /// <summary>
        /// Runs the first refresh here because the fragment's View property is only set once
        /// OnCreateView has returned; the refresh reads View, not its argument.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            ViewModel_ConnectivityUpdated(null, null);
        }

        public override void OnDestroy()
        {
            // The fragment disposes its view model when it is destroyed, so the view model is not
            // reused after this point.
            this.ViewModel?.Dispose();
            base.OnDestroy();
        }

        private void SetupView(View view)
        {
            // Each stub is inflated exactly once here; a ViewStub removes itself from the
            // hierarchy on inflation, so a second lookup by the stub id would return null.
            var singleStreamerStub = view.FindViewById<ViewStub>(Resource.Id.single_streamer_stub);
            singleStreamerView = singleStreamerStub.Inflate();

            var doubleStreamerStub = view.FindViewById<ViewStub>(Resource.Id.double_streamers_stub);
            doubleStreamersView = doubleStreamerStub.Inflate();
            
            var header = view.FindViewById<HeaderControl>(Resource.Id.header);

            centerStreamerIcon = singleStreamerView.FindViewById<ImageView>(Resource.Id.single_streamer);
            centerStreamerLabel = singleStreamerView.FindViewById<TextView>(Resource.Id.center_streamer_connectivity_text);
            alertButtonHiLeft = view.FindViewById<AlertAnimButton>(Resource.Id.alert_button_left_hi);
            alertButtonHiRight = view.FindViewById<AlertAnimButton>(Resource.Id.alert_button_right_hi);
            singleAlertButtonStreamerLeft = singleStreamerView.FindViewById<AlertAnimButton>(Resource.Id.alert_button_single_streamer_left);
            singleAlertButtonStreamerRight = singleStreamerView.FindViewById<AlertAnimButton>(Resource.Id.alert_button_single_streamer_right);

            // These ImageViews show Bluetooth-network icons for the single-streamer layout; they
            // are bound below to the left and right connection-issue values.
            var singleBluetooth = singleStreamerView.FindViewById<ImageView>(Resource.Id.cross_bluetooth_network_left);
            var singleCrossIcon = singleStreamerView.FindViewById<ImageView>(Resource.Id.cross_bluetooth_network_right);

            // Same ids as in the single-streamer layout; searching doubleStreamersView instead of
            // the root picks this layout's copy rather than the first match.
            var doubleAlertStreamerLeft = doubleStreamersView.FindViewById<AlertAnimButton>(Resource.Id.alert_button_single_streamer_left);
            var doubleAlertStreamerRight = doubleStreamersView.FindViewById<AlertAnimButton>(Resource.Id.alert_button_single_streamer_right);

            var doubleCrossLeftIcon = doubleStreamersView.FindViewById<ImageView>(Resource.Id.cross_bluetooth_network_left);
            var doubleCrossRightIcon = doubleStreamersView.FindViewById<ImageView>(Resource.Id.cross_bluetooth_network_right);

            var doubleNetworkLeft = doubleStreamersView.FindViewById<ImageView>(Resource.Id.bluetooth_network_left);
            var doubleNetworkRight = doubleStreamersView.FindViewById<ImageView>(Resource.Id.bluetooth_network_right);

            var streamerLabelLeft = doubleStreamersView.FindViewById<TextView>(Resource.Id.left_streamer_connectivity_text);
            var streamerLabelRight = doubleStreamersView.FindViewById<TextView>(Resource.Id.right_streamer_connectivity_text);
            
            // The remaining widgets live outside both stubs, so they are looked up on the root
            // view.
            var leftHiContainer = view.FindViewById<ImageView>(Resource.Id.left_hi_container);
            var rightHiContainer = view.FindViewById<ImageView>(Resource.Id.right_hi_container);
            var leftBattery = view.FindViewById<ImageView>(Resource.Id.left_battery);
            var rightBattery = view.FindViewById<ImageView>(Resource.Id.right_battery);
            var leftBatCircle = view.FindViewById<ImageView>(Resource.Id.left_battery_circle);
            var rightBatCircle = view.FindViewById<ImageView>(Resource.Id.right_battery_circle);

            var leftBatMotherRechargeable = view.FindViewById<GNCharging>(Resource.Id.left_battery_rechargeable);
            var rightBatMotherRechargeable = view.FindViewById<GNCharging>(Resource.Id.right_battery_rechargeable);

            // Collects all declarative bindings; none take effect until set.Apply at the end of
            // this method.
            var set = this.CreateBindingSet<ConnectivityFragment, ConnectivityViewModel>();
            set.Bind(header).To(vm => vm.HeaderViewModel);

            // Both side alert buttons open the same dialog command; the side is not passed as a
            // parameter.
            set.Bind(alertButtonHiLeft).For("Click").To(vm => vm.ShowHiDialogCommand);

            set.Bind(alertButtonHiRight).For("Click").To(vm => vm.ShowHiDialogCommand);

            set.Bind(leftHiContainer).For("ImageSrc").To(vm => vm.LeftHIImage.IconName);
            set.Bind(rightHiContainer).For("ImageSrc").To(vm => vm.RightHIImage.IconName);
            set.Bind(leftHiContainer).For("Tint").To(vm => vm.LeftHIImage.NormalColor);
            set.Bind(rightHiContainer).For("Tint").To(vm => vm.RightHIImage.NormalColor);

            // Tapping a device image and tapping its charging widget run the same
            // rechargeable-battery command for that side.
            set.Bind(leftHiContainer).For("Click").To(vm => vm.ShowLeftRechargeableBatteryDialogCommand);
            set.Bind(rightHiContainer).For("Click").To(vm => vm.ShowRightRechargeableBatteryDialogCommand);

            // The battery circle is visible only while a receiver detection error is reported for
            // that side, and tapping it opens the matching dialog.
            set.Bind(leftBatCircle).For("Visible").To(vm => vm.LeftReceiverDetectionErrorVisible);
            set.Bind(rightBatCircle).For("Visible").To(vm => vm.RightReceiverDetectionErrorVisible);

            set.Bind(leftBatCircle).For("Click").To(vm => vm.ShowLeftRieDialogCommand);
            set.Bind(rightBatCircle).For("Click").To(vm => vm.ShowRightRieDialogCommand);

            set.Bind(leftBatMotherRechargeable).For("Click").To(vm => vm.ShowLeftRechargeableBatteryDialogCommand);
            set.Bind(rightBatMotherRechargeable).For("Click").To(vm => vm.ShowRightRechargeableBatteryDialogCommand);

            set.Bind(leftBatMotherRechargeable).For("Visible").To(vm => vm.LeftSideChargingVisible);
            set.Bind(rightBatMotherRechargeable).For("Visible").To(vm => vm.RightSideChargingVisible);

            // Binds the charging control's default property to the animated-charging value for
            // that side.
            set.Bind(leftBatMotherRechargeable).To(vm => vm.LeftHIAnimatedCharging);
            set.Bind(rightBatMotherRechargeable).To(vm => vm.RightHIAnimatedCharging);

            set.Bind(centerStreamerIcon).For("Visible").To(ViewModel => ViewModel.OneStreamerItemsVisible);
            set.Bind(centerStreamerLabel).For("Visible").To(ViewModel => ViewModel.OneStreamerItemsVisible);
            // Icon tint and label text colour come from the same issue value through the
            // ConnectivityColorIssue converter, so both change colour together.
            set.Bind(centerStreamerIcon).For("Tint").To(vm => vm.CenterStreamerIssue).WithConversion("ConnectivityColorIssue", null);
            set.Bind(centerStreamerLabel).For("TextColor").To(vm => vm.CenterStreamerIssue).WithConversion("ConnectivityColorIssue", null);
            set.Bind(centerStreamerLabel).To(vm => vm.CenterStreamerLabel);
            set.Bind(centerStreamerIcon).For("ImageSrc").To(vm => vm.CenterStreamerImage);

            set.Bind(singleBluetooth).For("Visible").To(ViewModel => ViewModel.LeftStreamerConnectionImageVisible);
            set.Bind(singleCrossIcon).For("Visible").To(ViewModel => ViewModel.RightStreamerConnectionImageVisible);
            // The Start and End gravity values are passed as converter parameters so one converter
            // can pick a drawable for the left or the right side.
            set.Bind(singleBluetooth).For("ImageSrc").To(vm => vm.LeftSingleStreamerConnectionIssue).WithConversion(
                "SingleConnectionDrawableName", GravityFlags.Start);
            set.Bind(singleCrossIcon).For("ImageSrc").To(vm => vm.RightSingleStreamerConnectionIssue).WithConversion(
                "SingleConnectionDrawableName", GravityFlags.End);

            set.Bind(singleAlertButtonStreamerLeft).For("Click").To(vm => vm.ShowDeviceDialogCommand);
            set.Bind(singleAlertButtonStreamerRight).For("Click").To(vm => vm.ShowDeviceDialogCommand);
            // Visibility is bound straight to the connection-issue value; the alert shows only
            // when the view model reports an issue for that side.
            set.Bind(singleAlertButtonStreamerLeft).For("Visible").To(vm => vm.LeftSingleStreamerConnectionIssue);
            set.Bind(singleAlertButtonStreamerRight).For("Visible").To(vm => vm.RightSingleStreamerConnectionIssue);

            // All streamer alert buttons, single and double, run the same device dialog command.
            set.Bind(doubleAlertStreamerLeft).For("Click").To(vm => vm.ShowDeviceDialogCommand);
            set.Bind(doubleAlertStreamerRight).For("Click").To(vm => vm.ShowDeviceDialogCommand);
            set.Bind(doubleAlertStreamerLeft).For("Visible").To(vm => vm.LeftDoubleStreamerConnectionIssue);
            set.Bind(doubleAlertStreamerRight).For("Visible").To(vm => vm.RightDoubleStreamerConnectionIssue);
            set.Bind(doubleNetworkLeft).For("Tint").To(vm => vm.LeftDoubleStreamerConnectionIssue).WithConversion("ConnectivityColorIssue", null);
            set.Bind(doubleNetworkRight).For("Tint").To(vm => vm.RightDoubleStreamerConnectionIssue).WithConversion("ConnectivityColorIssue", null);
            set.Bind(doubleNetworkLeft).For("ImageSrc").To(vm => vm.LeftStreamerImage);
            set.Bind(doubleNetworkRight).For("ImageSrc").To(vm => vm.RightStreamerImage);
            set.Bind(streamerLabelLeft).For("TextColor").To(vm => vm.LeftDoubleStreamerConnectionIssue).WithConversion("ConnectivityColorIssue", null);
            set.Bind(streamerLabelRight).For("TextColor").To(vm => vm.RightDoubleStreamerConnectionIssue).WithConversion("ConnectivityColorIssue", null);
            set.Bind(streamerLabelLeft).To(vm => vm.LeftStreamerLabel);
            set.Bind(streamerLabelRight).To(vm => vm.RightStreamerLabel);
            // The double-streamer status icons use a separate converter,
            // DoubleConnectionDrawableName, with no side parameter.
            set.Bind(doubleCrossLeftIcon).For("ImageSrc").To(vm => vm.LeftDoubleStreamerConnectionIssue).WithConversion("DoubleConnectionDrawableName", null);
            set.Bind(doubleCrossRightIcon).For("ImageSrc").To(vm => vm.RightDoubleStreamerConnectionIssue).WithConversion("DoubleConnectionDrawableName", null);

            set.Bind(leftBattery).For("Click").To(vm => vm.ShowLeftBatteryDialogCommand);
            set.Bind(rightBattery).For("Click").To(vm => vm.ShowRightBatteryDialogCommand);

            // Binds back into this fragment: a true ShowBluetoothSettings opens system settings,
            // and a new NumberOfStreamers switches the streamer layout.
            set.Bind(this).For(t => t.ShowBluetoothSettings).To(vm => vm.ShowBluetoothSettings);
            set.Bind(this).For(t => t.NumberOfStreamers).To(vm => vm.NumberOfStreamers);

            // Applying the set pushes current view-model values, which can already call
            // ReflectStreamersVisibility; the stub fields assigned above must be set by then.
            set.Apply();
        }

        public override void OnStart()
        {
            base.OnStart();
            // Subscribes only when a view model exists, then refreshes at once so changes made
            // while the fragment was stopped are shown.
            if (ViewModel != null)
            {
                ViewModel.ConnectivityUpdated += ViewModel_ConnectivityUpdated;
                ViewModel.DemoModeUpdated += ViewModel_DemoModeUpdated;
                ViewModel_ConnectivityUpdated(null, null);
            }
        }

        private void TurnOnBluetooth()
        {
            // The message is created before Bluetooth is enabled so its text and UI-test id are
            // ready for the snackbar.
            var message = new StringsIds("ConnectivityWaitingForConnectionMessage");

            // The null-conditional call skips enabling when the device reports no default
            // Bluetooth adapter; the snackbar is still shown.
            BluetoothAdapter.DefaultAdapter?.Enable();

            // Shows the waiting message for 6000 milliseconds, passing the view's bottom padding
            // and the message's UI-test id to the shared snackbar style helper.
            GNSnackbarBuilder.SetupStyle(
                Snackbar.Make(
                    this.View,
                    message.Text,
                    6000), 
                this.View.PaddingBottom, 
                message.UITestID)
            .Show();
        }
        
        /// <summary>
        /// Removes the same two handlers added in OnStart so a stopped fragment no longer refreshes
        /// its views.
        /// </summary>
        public override void OnStop()
        {
            ViewModel.ConnectivityUpdated -= ViewModel_ConnectivityUpdated;
            ViewModel.DemoModeUpdated -= ViewModel_DemoModeUpdated;

            base.OnStop();
        }

        private void OpenBluetoothSettings()
        {
            // The intent opens the system Bluetooth settings through the standard settings action.
            // NewTask starts it in its own task, separate from this app.
            var intent = new Intent(global::Android.Provider.Settings.ActionBluetoothSettings);

            intent.SetFlags(ActivityFlags.NewTask);

            StartActivity(intent);
        }

        private void ShowHiConnection(View view)
        {
            // Called from the event handlers, which may run before a view model is attached; with
            // none, nothing is changed.
            if (ViewModel == null)
                return;

            // Exactly one of the three top-level layouts is shown. Bluetooth off outside demo mode
            // wins first, then no paired hearing aids, otherwise the main layout; demo mode
            // therefore skips the Bluetooth check.
            if (!ViewModel.BlueToothEnabled && !ViewModel.IsInDemoMode)
            {
                view.FindViewById(Resource.Id.turn_on_bluetooth_layout).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.bluetooth_off_layout).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.main_layout).Visibility = ViewStates.Gone;

                // Kept in a field; TintHelper is called with false, the same flag
                // ShowBatteryStatus passes for batteries that should not be highlighted.
                bluetoothImg = view.FindViewById<ImageView>(Resource.Id.bluetooth_off_phone);
                TintHelper.TintImage(bluetoothImg, false);
                
                var btnControl = view.FindViewById<ButtonControl>(Resource.Id.turn_on_bluetooth_button);
                // A new button view model is built on each refresh in this state, bordered and
                // highlighted, with its click running TurnOnBluetooth; assigning DataContext
                // rebinds the ButtonControl to it.
                var button = Gandalf.ViewModels.Common.Factories.ButtonViewModelFactory.CreateButton(string.Empty,
                new StringsIds("BluetoothEnableButtonText"),
                   null,
                    ColorStyles.Highlighted);

                button.ShowBorder = true;
                button.Click = new MvvmCross.Core.ViewModels.MvxCommand(TurnOnBluetooth);

                btnControl.DataContext = button;

                var bodyText = (TextView)view.FindViewById(Resource.Id.turn_on_bluetooth_body);
                bodyText.Text = global::Resources.Strings.ErrorBluetoothConnectionBody;
            }
            else if (ViewModel.NoPairedHearingAids)
            {
                view.FindViewById(Resource.Id.turn_on_bluetooth_layout).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.bluetooth_off_layout).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.main_layout).Visibility = ViewStates.Gone;
            }
            else
            {
                view.FindViewById(Resource.Id.turn_on_bluetooth_layout).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.bluetooth_off_layout).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.main_layout).Visibility = ViewStates.Visible;
            }
            
            // The per-side sections run after the layout choice regardless of which top-level
            // layout is visible, so the side views stay current while hidden.
            if (ViewModel.HiLeft.IsInUse)
            {
                view.FindViewById(Resource.Id.left_hi_layout).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.left_hi_container).Visibility = ViewStates.Visible;

                // The plain title and the battery-status text swap places: while charging is shown
                // the status text appears and the title hides, otherwise the reverse.
                view.FindViewById(Resource.Id.left_status).Visibility = ViewModel.LeftSideChargingVisible ? ViewStates.Gone : ViewStates.Visible;
                view.FindViewById(Resource.Id.left_battery_status).Visibility = ViewModel.LeftSideChargingVisible ? ViewStates.Visible : ViewStates.Gone;
                // Made visible here, but ShowBatteryStatus runs right after and sets the battery
                // icon's final visibility.
                view.FindViewById(Resource.Id.left_battery).Visibility = ViewStates.Visible;

                bool connectionProblem = ViewModel.LeftConnectionIssue;
                bool isCharging = ViewModel.LeftSideIsCharging;


                // Colour priority is failure, then charging, then normal text colour. For example,
                // a side with a connection problem that is also charging gets the failure tint,
                // because the problem test comes first.
                Color connectionStateColor = connectionProblem ? ViewModel.DeviceFailureTintColor.ToDroidColor() :
                    isCharging ? ViewModel.DeviceSuccessTintColor.ToDroidColor() : 
                    ViewModel.TextFontColor.ToDroidColor();

                var batteryStatusLeft = (TextView)view.FindViewById(Resource.Id.left_battery_status);
                var titleWearLeft = (TextView)view.FindViewById(Resource.Id.left_status);

                // A Light weight of the configured font is applied only to the battery-status
                // text, not the title.
                var hiLeftTypeface = new FontStyle()
                {
                    Name = global::Resources.CommonConfig.FontName,
                    Weight = "Light"
                };

                batteryStatusLeft.Typeface = hiLeftTypeface.GetTypeface();

                // Both text views get the same left-side title; only the colour and typeface of
                // the status text differ.
                titleWearLeft.Text = batteryStatusLeft.Text = global::Resources.Strings.ConnectivityLeftHITitle;
                batteryStatusLeft.SetTextColor(connectionStateColor);

                var leftImg = (ImageView)view.FindViewById(Resource.Id.connectivity_hi_image_left);

                // The charging drawable is used for a connection problem as well as for charging;
                // only the tint set on the next line tells them apart.
                leftImg.SetImageResource(connectionProblem || isCharging ? Resource.Drawable.EbsCharging : Resource.Drawable.EbsNormal);
                leftImg.TintImage(connectionStateColor);
                alertButtonHiLeft.Visibility = connectionProblem ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                // An unused side has all five of its views hidden.
                view.FindViewById(Resource.Id.left_hi_layout).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.left_hi_container).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.left_status).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.left_battery_status).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.left_battery).Visibility = ViewStates.Gone;
            }

            // Mirrors the left-side logic, with right-side view-model values and drawables.
            if (ViewModel.HiRight.IsInUse)
            {
                view.FindViewById(Resource.Id.right_hi_layout).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.right_hi_container).Visibility = ViewStates.Visible;
                view.FindViewById(Resource.Id.right_status).Visibility = ViewModel.RightSideChargingVisible ? ViewStates.Gone : ViewStates.Visible;
                view.FindViewById(Resource.Id.right_battery_status).Visibility = ViewModel.RightSideChargingVisible ? ViewStates.Visible : ViewStates.Gone;
                view.FindViewById(Resource.Id.right_battery).Visibility = ViewStates.Visible;

                bool connectionProblem = ViewModel.RightConnectionIssue;
                bool isCharging = ViewModel.RightSideIsCharging;

                // Same priority as the left side: failure before charging before the normal text
                // colour.
                Color connectionStateColor = connectionProblem ? ViewModel.DeviceFailureTintColor.ToDroidColor() :
                    isCharging ? ViewModel.DeviceSuccessTintColor.ToDroidColor() : 
                    ViewModel.TextFontColor.ToDroidColor();

                var rightStatus = (TextView)view.FindViewById(Resource.Id.right_battery_status);
                var titleWearRight = (TextView)view.FindViewById(Resource.Id.right_status);

                var hiRightTypeface = new FontStyle()
                {
                    Name = global::Resources.CommonConfig.FontName,
                    Weight = "Light"
                };

                rightStatus.Typeface = hiRightTypeface.GetTypeface();

                titleWearRight.Text = rightStatus.Text = global::Resources.Strings.ConnectivityRightHITitle;
                rightStatus.SetTextColor(connectionStateColor);

                var rightImg = (ImageView)view.FindViewById(Resource.Id.connectivity_hi_image_right);

                // The right side uses its own mirrored drawables, EbsChargingRight and
                // EbsNormalRight.
                rightImg.SetImageResource(connectionProblem || isCharging ? Resource.Drawable.EbsChargingRight : Resource.Drawable.EbsNormalRight);

                rightImg.TintImage(connectionStateColor);
                alertButtonHiRight.Visibility = connectionProblem ? ViewStates.Visible : ViewStates.Gone;
            }
            else
            {
                view.FindViewById(Resource.Id.right_hi_layout).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.right_hi_container).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.right_status).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.right_battery_status).Visibility = ViewStates.Gone;
                view.FindViewById(Resource.Id.right_battery).Visibility = ViewStates.Gone;
            }

        }

        /// <summary>
        /// Only 1 and 2 show a layout; any other value, including 0 and the initial -1, hides both
        /// streamer views.
        /// </summary>
        private void ReflectStreamersVisibility()
        {
            if (NumberOfStreamers == 2)
            {
                singleStreamerView.Visibility = ViewStates.Gone;
                doubleStreamersView.Visibility = ViewStates.Visible;
            }
            else if (NumberOfStreamers == 1)
            {
                singleStreamerView.Visibility = ViewStates.Visible;
                doubleStreamersView.Visibility = ViewStates.Gone;
            }
            else
            {
                singleStreamerView.Visibility = ViewStates.Gone;
                doubleStreamersView.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Refines the battery icons after ShowHiConnection; it has no null check of its own and
        /// relies on its caller to check ViewModel first. Sides not in use are left as
        /// ShowHiConnection set them.
        /// </summary>
        private void ShowBatteryStatus(View view)
        {
            if (ViewModel.HiLeft.IsInUse)
            {
                var leftBat = view.FindViewById<ImageView>(Resource.Id.left_battery);

                // The battery is highlighted only when the level should be tinted and the side has
                // no connection issue, so a connection problem suppresses the low-battery warning.
                bool showBattery =
                  ViewModel.ShouldTintBatteriesDueToLevel(ViewModel.LeftBatteryLevel) && !ViewModel.LeftConnectionIssue;

                bool chargingIndicationVisible = ViewModel.LeftSideChargingVisible;
                bool receiverDetectionErrorVisible = ViewModel.LeftReceiverDetectionErrorVisible;

                TintHelper.TintImage(leftBat, showBattery);

                // Even a highlighted battery stays hidden while charging is shown or a receiver
                // detection error is shown, since those take that spot. Example: a tint-worthy
                // level, no issue, not charging and no error gives a tinted, visible, wriggling
                // icon.
                leftBat.Visibility = showBattery && !chargingIndicationVisible && !receiverDetectionErrorVisible ? ViewStates.Visible : ViewStates.Gone;

                // The attention animation runs on every refresh that meets this condition, so
                // repeated updates restart it.
                if (showBattery && !chargingIndicationVisible)
                {
                    WriggleView(leftBat);
                }
            }

            if (ViewModel.HiRight.IsInUse)
            {
                var rightBat = view.FindViewById<ImageView>(Resource.Id.right_battery);

                // Same rule as the left side: a tint-worthy level with no connection issue on that
                // side.
                bool showBatteries =
                   ViewModel.ShouldTintBatteriesDueToLevel(ViewModel.RightBatteryLevel) && !ViewModel.RightConnectionIssue;

                bool chargingIndicationVisible = ViewModel.RightSideChargingVisible;
                bool receiverDetectionErrorVisible = ViewModel.RightReceiverDetectionErrorVisible;

                TintHelper.TintImage(rightBat, showBatteries);

                rightBat.Visibility = showBatteries && !chargingIndicationVisible && !receiverDetectionErrorVisible ? ViewStates.Visible : ViewStates.Gone;

                if (!chargingIndicationVisible && showBatteries)
                {
                    WriggleView(rightBat);
                }
            }

        }
        /// <summary>
        /// Ignores a null view. The cycle interpolator makes the 0 to 15 degree rotation about the
        /// view's centre swing between -15 and +15 degrees, two full swings per 550 ms run;
        /// RepeatCount 3 gives four runs, about 2200 ms and eight swings in all.
        /// </summary>
        private void WriggleView(ImageView bat)
        {
            if (bat != null)
            {
                var interpolator = new CycleInterpolator(2);
                var rotate = new RotateAnimation(0.0f, 15.0f, Dimension.RelativeToSelf, 0.5f, Dimension.RelativeToSelf, 0.5f)
                {
                    Duration = 550,
                    Interpolator = interpolator,
                    RepeatCount = 3
                };
                bat.StartAnimation(rotate);
            }
        }
        /// <summary>
        /// Demo mode changes which top-level layout ShowHiConnection picks, so a demo-mode change
        /// runs the full refresh.
        /// </summary>
        private void ViewModel_DemoModeUpdated(object sender, EventArgs e)
        {
            ViewModel_ConnectivityUpdated(null, null);
        }

        /// <summary>
        /// Sender and arguments are ignored, which lets lifecycle methods call this with nulls. It
        /// reads the fragment's View; ShowHiConnection must run before ShowBatteryStatus, whose
        /// battery visibility overrides what ShowHiConnection just set.
        /// </summary>
        private void ViewModel_ConnectivityUpdated(object sender, EventArgs e)
        {
            if (ViewModel == null)
                return;

            ShowHiConnection(View);
            ShowBatteryStatus(View);
        }
    }
}
