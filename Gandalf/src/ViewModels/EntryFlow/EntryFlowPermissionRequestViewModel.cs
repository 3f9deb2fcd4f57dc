/*
 * Holds the entry flow on this screen until location permission, location services and Bluetooth
 * are all available, then sends Next to the state machine. The constructor subscribes to
 * connectivity changes and, when location services are off, starts a one-second poll. The poll,
 * the connectivity handler and the view's resume all funnel into OnResume. OnResume either
 * advances or calls ConfigureButtons, which shows the first missing requirement by swapping title,
 * body, icon and right-hand button, and may raise a dialog event. OnPause only sets a flag that
 * the poll reads before calling OnResume.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Location;
using Gandalf.ViewModels.Common;
using MvvmCross.Core.ViewModels;
using Model.Extensions;
using Model;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowPermissionRequestViewModel : EntryFlowViewModel
    {
        private readonly IPermissionManager _permissionManager;
        private readonly ILocationManager _locationManager;
        /// <summary>
        /// Once set, this stops the poll loop and prevents a second Next event.
        /// </summary>
        private bool _navigated;
        /// <summary>
        /// Set by OnPause and cleared at the start of OnResume; only the poll reads it, after
        /// location services turn on.
        /// </summary>
        private bool _paused;

        //protections against repeat OKCancel dialogs
        private bool _isLocationServiceDialogShown;
        /// <summary>
        /// Neither flag is ever reset, so each enable dialog opens automatically at most once per
        /// instance.
        /// </summary>
        private bool _isBluetoothDialogShown;

        /// <summary>
        /// Passed as the Allow button's action; the delegate is read when the button is built, so a
        /// handler attached later is not seen by an existing button until ConfigureButtons rebuilds
        /// it.
        /// </summary>
        public event Action ShowRequestPermission;

        public event Action GoToSettings;

        /// <summary>
        /// Raised at most once by ShowLocationServiceEnableDialog, and also captured as the action
        /// of the turn-on-location button each time ConfigureButtons builds it.
        /// </summary>
        public event Action DisplayLocationServiceEnableDialog;

        public event Action DisplayBluetoothEnableDialog;

        /// <summary>
        /// Assigned in OnInit, so it is null until the base class runs OnInit.
        /// </summary>
        public IMvxCommand ShowExplanationCommand { get; set; }

        public LabelViewModel TitleLabelModel
        {
            get { return _titleLabelModel; }
            private set
            {
                _titleLabelModel = value;
                RaisePropertyChanged(() => TitleLabelModel);
            }
        }

        private LabelViewModel _titleLabelModel;

        public LabelViewModel DescribtionLabelModel
        {
            get { return _descriptionLabelViewModel; }
            private set
            {
                _descriptionLabelViewModel = value;
                RaisePropertyChanged(() => DescribtionLabelModel);
            }
        }

        private LabelViewModel _descriptionLabelViewModel;

        public IconViewModel HiImage
        {
            get { return _hiImage; }
            private set
            {
                _hiImage = value;
                RaisePropertyChanged(() => HiImage);
            }
        }

        private IconViewModel _hiImage;

        /// <summary>
        /// Each read builds a new IconViewModel; no change notification is raised for it.
        /// </summary>
        public IconViewModel BottomImage => new IconViewModel()
        {
            IconName = "menu_about_s",
            NormalColor = SharedThemeManager.LightTheme.Brand
        };


        public EntryFlowPermissionRequestViewModel(IPermissionManager permissionManager, ILocationManager locationManager)
        {
            _permissionManager = permissionManager;
            _locationManager = locationManager;
            // The handler runs OnResume on connectivity changes; OnResume unsubscribes it once all
            // requirements are met.
            _locationManager.ConnectionChangedChanged += LocationManagerConnectionChangedChanged;

            if (!_locationManager.IsGeolocationEnabled)
            {
                // Not awaited; the poll runs in the background while the constructor goes on.
                StartPoll();
            }

            // Runs after StartPoll has reached its first await, since the poll only starts when
            // location is off and begins with a delay.
            ConfigureInitialUI();
        }

        /// <summary>
        /// Example: if location turns on 2.5 s after start, the checks at 1 s and 2 s fail, the
        /// check at 3 s passes and the loop exits. The returned task is not kept, so nothing awaits
        /// it.
        /// </summary>
        private async Task StartPoll()
        {
            while (!_locationManager.IsGeolocationEnabled)
            {
                await Task.Delay(1000); //check every second
                if (_navigated)
                {
                    return; // no polling anymore, since we're navigated away anyway.
                }
            }

            // The poll does not resume while the screen is paused; OnResume will run again when
            // the screen comes back.
            if (!_paused)
            {
                // OnResume can still stay on this screen if permission or Bluetooth is missing; it
                // then rebuilds the buttons instead.
                OnResume();
            }
        }

        public void OnResume()
        {
            // Cleared before the checks, so a poll that finishes later will call OnResume again.
            _paused = false;

            // Advances only when location permission, location services and Bluetooth are all on.
            if (_permissionManager.LocationPermissionIsGranted && _locationManager.IsGeolocationEnabled
                && BleManager.State == BLE.BLEState.On)
            {
                // After this, connectivity changes no longer re-run the checks.
                _locationManager.ConnectionChangedChanged -= LocationManagerConnectionChangedChanged;
                // Guards against a second Next event when the poll and the event handler both
                // reach this point.
                if (!_navigated)
                {
                    StateMachine.HandleEvent(EntryFlowEventEnum.Next, this);
                }
                // Also makes a running poll return at its next tick.
                _navigated = true;
                return;
            }

            // Reached whenever any one of the three requirements is still missing.
            ConfigureButtons();
        }

        public void OnPause()
        {
            _paused = true;
        }

        /// <summary>
        /// Sender and arguments are ignored; every connectivity change re-runs the full check.
        /// </summary>
        private void LocationManagerConnectionChangedChanged(object sender, ConnectivityChangedEventArgs e)
        {
            OnResume();
        }

        /// <summary>
        /// Builds the first set of buttons; later sets come from OnResume calls that do not
        /// advance.
        /// </summary>
        protected override void OnInit()
        {
            SetupHeaderAndFooter();
            ConfigureButtons();
            ShowExplanationCommand = new MvxCommand(OnShowExplanationCommand, CanExecute);
        }

        /// <summary>
        /// The explanation stays available until both permission and location services are in
        /// place.
        /// </summary>
        private bool CanExecute()
        {
            // Example: permission granted and location off gives true; both on gives false even
            // while Bluetooth is off.
            return !_permissionManager.LocationPermissionIsGranted || !_locationManager.IsGeolocationEnabled;
        }

        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("GCTitle");
            // Marks this screen as the first wizard step.
            WizardStatus.CurrentStep = 0;
        }

        private void ConfigureInitialUI()
        {
            DescriptionLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCLocationPermissionBody"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
            };
            TitleLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCLocationPermissionTitle").ToUpper(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };
            HiImage = new IconViewModel
            {
                IconName = "location_permissions"
            };
        }

        /// <summary>
        /// Buttons are rebuilt from scratch each time, so the exit button is always first and at
        /// most one right-hand action is added.
        /// </summary>
        private void ConfigureButtons()
        {
            // Clearing first keeps repeated calls from stacking duplicate buttons.
            Buttons.Clear();
            Buttons.Add(CreateExitToDemoButton(Alignment.Left));

            // Checks run in order permission, location services, Bluetooth, and only the first
            // missing one is shown. If permission and location are on and Bluetooth is not off or
            // unauthorized, the exit button is the only button.
            if (_permissionManager.LocationPermissionIsGranted)
            {
                if (!_locationManager.IsGeolocationEnabled)
                {
                    ConfigureLocationServiceUI();
                    // The dialog opens only once per view model because of
                    // _isLocationServiceDialogShown; the button still lets the user reopen it.
                    ShowLocationServiceEnableDialog();
                }
                else if (BleManager.State.IsOffOrUnauthorized())
                {
                    ConfigureBluetoothEnableUI();
                    //launch Bluetooth confirmation prompt here:
                    ShowBluetoothEnableDialog();
                }
            }
            else
            {
                // When the system will no longer show the permission prompt, the user is sent to
                // settings instead.
                if (_permissionManager.LocationPermissionRequestIsDisabled)
                {
                    // Settings is offered in place of Allow once further permission requests are
                    // disabled.
                    Buttons.Add(CreateGoToSettingsButton(Alignment.Right));
                }
                else
                {
                    Buttons.Add(CreateAllowButton(Alignment.Right));
                }
            }
        }

        private void ConfigureLocationServiceUI()
        {
            DescriptionLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCgpsPermissionBody"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
            };
            TitleLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCgpsPermissionTitle").ToUpper(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };
            HiImage = new IconViewModel
            {
                IconName = "location_turnon"
            };
            // Added after the exit button that ConfigureButtons placed first.
            Buttons.Add(CreateTurnOnLocationButton(Alignment.Right));
        }

        private void ConfigureBluetoothEnableUI()
        {
            DescriptionLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCbluetoothPermissionBody"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
            };
            TitleLabelModel = new LabelViewModel
            {
                Text = new StringsIds("GCbluetoothPermissionTitle").ToUpper(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };
            HiImage = new IconViewModel
            {
                IconName = "location_bluetooth"
            };
            Buttons.Add(CreateTurnOnBluetoothButton(Alignment.Right));
        }

        private void ShowLocationServiceEnableDialog()
        {
            if (_isLocationServiceDialogShown)
            {
                return;
            }

            _isLocationServiceDialogShown = true;
            // With no subscriber nothing opens, but the flag is still set, so a handler attached
            // later does not get the automatic dialog.
            DisplayLocationServiceEnableDialog?.Invoke();
        }

        private void ShowBluetoothEnableDialog()
        {
            if (_isBluetoothDialogShown)
            {
                return;
            }

            // Same once-only rule as the location dialog, tracked by its own flag.
            _isBluetoothDialogShown = true;
            DisplayBluetoothEnableDialog?.Invoke();
        }

        private void OnShowExplanationCommand()
        {
            // The OK button only closes the dialog.
            var cmd = new MvxCommand(() => { });
            var buttons = new List<DialogButtonViewModel>
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConsentPopupButtonOK"), cmd)
            };

            // Title is shared with the initial screen; only the body text differs.
            DialogViewModel.ShowDialog(new StringsIds("GCLocationPermissionTitle"),
                new StringsIds("GCLocationPermissionInfoBody"), buttons, UITestIDs.DialogBoxLocationNeeded);
        }

        private ToolbarButtonViewModel CreateExitToDemoButton(Alignment alignment)
        {
            // Every button here sends EntryFlowEventEnum.Ok; they differ only in label, alignment
            // and action.
            return CreateButton(EntryFlowEventEnum.Ok,
                new StringsIds("GCLocationPermissionExitButtonLabel"), alignment, false, null, SetUserDialog);
        }

        private ToolbarButtonViewModel CreateAllowButton(Alignment alignment)
        {
            return CreateButton(EntryFlowEventEnum.Ok,
                new StringsIds("GCLocationPermissionAllowButtonLabel"), alignment, false, null, ShowRequestPermission);
        }

        private ToolbarButtonViewModel CreateGoToSettingsButton(Alignment alignment)
        {
            // The action is the GoToSettings delegate as it stands when ConfigureButtons runs.
            return CreateButton(EntryFlowEventEnum.Ok,
                new StringsIds("EntryFlowPairingPrepareBody2Step3IOS"), alignment, false, null, GoToSettings);
        }

        private ToolbarButtonViewModel CreateTurnOnLocationButton(Alignment alignment)
        {
            // Reuses the Allow label; the action is the same delegate that
            // ShowLocationServiceEnableDialog raises.
            return CreateButton(EntryFlowEventEnum.Ok,
                new StringsIds("GCLocationPermissionAllowButtonLabel"), alignment, false, null,
                DisplayLocationServiceEnableDialog);
        }

        private ToolbarButtonViewModel CreateTurnOnBluetoothButton(Alignment alignment)
        {
            // Same label as the other turn-on buttons; the action is the Bluetooth dialog
            // delegate.
            return CreateButton(EntryFlowEventEnum.Ok,
                new StringsIds("GCLocationPermissionAllowButtonLabel"), alignment, false, null,
                DisplayBluetoothEnableDialog);
        }

        //Overridden because bluetooth is not necessary in this step of the flow
        protected override void ShowBluetoothMessage()
        {
        }
    }
}
