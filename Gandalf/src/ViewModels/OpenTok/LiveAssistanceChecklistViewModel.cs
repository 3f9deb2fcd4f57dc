/*
 * Drives a checklist screen that shows six status items before a live-assistance session:
 * hearing-aid connection, hearing-aid battery, phone battery, internet, microphone permission and
 * camera permission. The constructor subscribes to the charging manager, the hearing model, the
 * connectivity plugin and the battery plugin, then builds each item through its Set...Item method,
 * logs the starting state and starts the permission flow. Each Set...Item method creates its item
 * on the first call and afterwards only refreshes the status, icon and bottom label, so the event
 * handlers reuse the same methods. Permission handling branches by platform. It either runs the
 * LiveAssistancePermissionRule or shows a dialog that leads to the app settings. ViewDestroy
 * removes the subscriptions, and the finalizer also detaches from the hearing system.
 */
using Gandalf.Classes;
using Gandalf.Managers;
using Gandalf.Managers.StartupManager.Rules;
using Gandalf.Managers.VoipManager;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using Plugin.Battery;
using Plugin.Battery.Abstractions;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Persistence;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Events;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Gandalf.ViewModels.OpenTok
{
    /// <summary>
    /// Every status evaluation reads the hearingSystem field, so AttachToHearingSystem must have
    /// run before any Set...Item method, icon property or label method is used.
    /// </summary>
    public class LiveAssistanceChecklistViewModel : MvxViewModel
    {
        /// <summary>
        /// SetProperty raises a change notification only when an item object is replaced. After the
        /// first call to its Set...Item method, each item is mutated in place instead.
        /// </summary>
        public LiveAssistanceChecklistItemViewModel CameraItem
        {
            get =>_cameraItem;
            set => SetProperty(ref _cameraItem, value);
        }

        public LiveAssistanceChecklistItemViewModel HearingAidsConnectedItem
        {
            get =>_hearingAidsConnectedItem;
            set => SetProperty(ref _hearingAidsConnectedItem, value);
        }

        public LiveAssistanceChecklistItemViewModel HearingAidsPoweredItem
        {
            get =>_hearingAidsPoweredItem;
            set => SetProperty(ref _hearingAidsPoweredItem, value);
        }

        public LiveAssistanceChecklistItemViewModel InternetItem
        {
            get =>_internetItem;
            set => SetProperty(ref _internetItem, value);
        }

        public LiveAssistanceChecklistItemViewModel MicrophoneItem
        {
            get =>_microphoneItem;
            set => SetProperty(ref _microphoneItem, value);
        }

        public LiveAssistanceChecklistItemViewModel MobileDeviceItem
        {
            get =>_mobileDeviceItem;
            set => SetProperty(ref _mobileDeviceItem, value);
        }

        /// <summary>
        /// These label properties are plain auto-properties with no change notification, so
        /// bindings only see the values assigned in the constructor.
        /// </summary>
        public LabelViewModel CheckLabel { get; set; }

        public LabelViewModel BodyTopLabel { get; set; }

        public LabelViewModel BodyBottomLabel { get; set; }
        public LabelViewModel PageHeader { get; set; }
        /// <summary>
        /// Built in the constructor by HeaderViewModelFactory, with a close button attached that
        /// targets this view model.
        /// </summary>
        public HeaderViewModel HeaderViewModel
        {
            get => header;
            set => SetProperty(ref header, value);
        }
        HeaderViewModel header;

        /// <summary>
        /// True when fewer than two instruments are paired. It is read only when the two
        /// hearing-aid items are first created, so a later change does not alter their top label
        /// text.
        /// </summary>
        bool isMonaural { get; set; }
        /// <summary>
        /// Supplies the left and right hearing-aid battery levels read by IsHIBattOK. Its change
        /// event only re-raises notifications on the powered item.
        /// </summary>
        protected IChargingManager ChargingManager { get; private set; }

        /// <summary>
        /// This is a command that gets called when the app returns to the foreground
        /// </summary>
        public IMvxCommand DidBecomeActiveCommand { get; set; }

        /// <summary>
        /// This is a command that gets called when the back button is tapped
        /// </summary>
        public IMvxCommand CloseViewCommand { get; private set; }

        /// <summary>
        /// Cross connectivity plugin instance
        /// </summary>
        public IConnectivity connectivity => CrossConnectivity.Current;

        /// <summary>
        /// Cross battery plugin instance
        /// </summary>
        public IBattery battery => CrossBattery.Current;

        /// <summary>
        /// Is the mobile device power level above the threshold of 20%
        /// </summary>
        public bool MobilePowerOK { get => battery.RemainingChargePercent > DeviceLowPowerLevel; }
        /// <summary>
        /// The threshold is exclusive. At 21% the phone battery counts as OK and at exactly 20% it
        /// counts as low, here, in EvalMobilePowerLabel and in Battery_BatteryChanged.
        /// </summary>
        private const int DeviceLowPowerLevel = 20;

        /// <summary>
        /// Are either of the network profiles enabled as a frame of reference for what an 'enough' internet speed is. 
        /// </summary>
        public bool InternetEnabled { get => connectivity.ConnectionTypes.Contains(ConnectionType.WiFi) || connectivity.ConnectionTypes.Contains(ConnectionType.Cellular); }
        /// <summary>
        /// Each read starts a new status check and blocks the calling thread on Result until it
        /// completes. Repeated reads can therefore return different values within one method.
        /// </summary>
        public PermissionStatus MicrophoneGranted => Permissions.CheckStatusAsync<Permissions.Microphone>().Result;
        public PermissionStatus CameraGranted => Permissions.CheckStatusAsync<Permissions.Camera>().Result;

        /// <summary>
        /// True if either permission is still Unknown. This decides the iOS branches in
        /// ForceExecutePermissionRule and LaunchDialog, and each evaluation queries both
        /// permissions again.
        /// </summary>
        public bool AnyUnknownPermissions => CameraGranted == PermissionStatus.Unknown || MicrophoneGranted == PermissionStatus.Unknown;
        /// <summary>
        /// Like the other graphic properties below, this builds a new IconViewModel on every get.
        /// An item's Icon therefore reflects the state at the moment its Set...Item method ran.
        /// </summary>
        public IconViewModel ConnectedGraphic
        {
            get
            {
                var localConnectedGraphic = new IconViewModel();
                // Uses the same connection test as the item's StatusOK and bottom label, so icon
                // and text agree.
                localConnectedGraphic.IconName = (hearingSystem.HearingSystemFullyConnected()) ? "tele_hearingaids_connected" : "tele_hearingaids_disconnected";
                localConnectedGraphic.NormalColor = GNColor.Empty;
                return localConnectedGraphic;
            }
        }
        public IconViewModel HIPoweredGraphic
        {
            get
            {
                var localPoweredGraphic = new IconViewModel();
                // IsHIBattOK returns true when the hearing system is not fully connected, so a
                // disconnected system shows the full-battery icon.
                localPoweredGraphic.IconName = (IsHIBattOK()) ? "tele_hearingaids_battery_full" : "tele_hearingaids_battery_low";
                localPoweredGraphic.NormalColor = GNColor.Empty;
                return localPoweredGraphic;
            }
        }
        public IconViewModel MobilePoweredGraphic
        {
            get
            {
                var localPoweredGraphic = new IconViewModel();
                localPoweredGraphic.IconName = (MobilePowerOK) ? "tele_mobile_enough_battery" : "tele_mobile_low_battery";
                localPoweredGraphic.NormalColor = GNColor.Empty;
                return localPoweredGraphic;
            }
        }
        public IconViewModel InternetGraphic
        {
            get
            {

                var localInternetGraphic = new IconViewModel();

                // No speed is measured. The fast-connection icon appears whenever WiFi or Cellular
                // is among the active connection types.
                localInternetGraphic.IconName = (InternetEnabled) ? "tele_internet_fast_connection" : "tele_internet_no_connection";
                localInternetGraphic.NormalColor = GNColor.Empty;

                return localInternetGraphic;
            }
        }
        public IconViewModel MicrophoneGraphic
        {
            get
            {
                var localMicGraphic = new IconViewModel();
                // Any status other than Granted, including Unknown, shows the denied icon.
                localMicGraphic.IconName = (MicrophoneGranted == PermissionStatus.Granted) ? "tele_microphone_access" : "tele_microphone_denied";
                localMicGraphic.NormalColor = GNColor.Empty;
                return localMicGraphic;
            }
        }
        public IconViewModel CameraGraphic
        {
            get
            {
                var localCamGraphic = new IconViewModel();
                localCamGraphic.IconName = (CameraGranted == PermissionStatus.Granted) ? "tele_camera_access" : "tele_camera_denied";
                localCamGraphic.NormalColor = GNColor.Empty;
                return localCamGraphic;
            }
        }

        /// <summary>
        /// Carries only a UI test id. Closing is handled by the header's close button and by
        /// CloseViewCommand.
        /// </summary>
        public ButtonViewModel CloseButton
        {
            get => _closeButton;
            set => SetProperty(ref _closeButton, value);
        }

        ButtonViewModel _closeButton;


        /// <summary>
        /// The last four parameters of the constructor are null-checked; the model, charging
        /// manager and startup manager are dereferenced right away instead.
        /// </summary>
        readonly ICrossPlatformPermissions _crossPlatformPermissions;
        readonly IVoipPermissionsBadgeManager _permissionsBadgeManager;
        readonly ITracker _tracker;
        readonly IPersistenceManager _persistenceManager;
        /// <summary>
        /// Taken from the startup manager in the constructor. It is run from several permission
        /// paths depending on platform and state.
        /// </summary>
        readonly LiveAssistancePermissionRule permissionRule;
        readonly Model.IHearingModel model;
        /// <summary>
        /// Optional constructor argument that defaults to null. It is read only on paths where the
        /// platform is not iOS; HandleGotoSettingsAction checks for Android first.
        /// </summary>
        readonly IDroidVoipCallingPrepManager _droidVoipCallingPrepManager;
        /// <summary>
        /// Not readonly because OnCurrentHearingSystemChanged swaps it when the model switches
        /// hearing systems.
        /// </summary>
        Model.IHearingSystem hearingSystem;

        private LiveAssistanceChecklistItemViewModel _cameraItem;
        private LiveAssistanceChecklistItemViewModel _hearingAidsConnectedItem;
        private LiveAssistanceChecklistItemViewModel _hearingAidsPoweredItem;
        private LiveAssistanceChecklistItemViewModel _internetItem;
        private LiveAssistanceChecklistItemViewModel _microphoneItem;
        private LiveAssistanceChecklistItemViewModel _mobileDeviceItem;

        /// <summary>
        /// Bold style for the top labels of items and plain centred style for their bottom labels.
        /// Both are captured from the light theme when the instance is created.
        /// </summary>
        FontStyle BoldedCenter = SharedThemeManager.LightTheme.FontStyles.Button1.Bolded();
        FontStyle BodyCentered = SharedThemeManager.LightTheme.FontStyles.Button1;
        GNColor NormColor = SharedThemeManager.LightTheme.Element;
        /// <summary>
        /// The order matters. Attaching to the hearing system must precede the Set...Item calls,
        /// because those read hearingSystem. The items exist before the tracking event and the
        /// permission flow start.
        /// </summary>
        public LiveAssistanceChecklistViewModel(Model.IHearingModel model, IChargingManager chargingManager, ICrossPlatformPermissions crossPlatformPermissions, IVoipPermissionsBadgeManager permissionsBadgeManager, Managers.IStartupManager startupManager, ITracker tracker, IPersistenceManager persistenceManager, IDroidVoipCallingPrepManager droidVoipCallingPrepManager = null )
        {  
            permissionRule = startupManager.GetRule<LiveAssistancePermissionRule>();
            this._crossPlatformPermissions = crossPlatformPermissions ?? throw new ArgumentNullException(nameof(crossPlatformPermissions));
            this._permissionsBadgeManager = permissionsBadgeManager ?? throw new ArgumentNullException(nameof(permissionsBadgeManager));
            this._tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));
            this._persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            this._droidVoipCallingPrepManager = droidVoipCallingPrepManager;
            this.ChargingManager = chargingManager;
            this.ChargingManager.UpdateChargingStatusChanged += UpdateChargingStatus;

            //Subscribe to the battery and connectivity plugins
            this.model = model;
            this.model.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            AttachToHearingSystem(this.model.CurrentHearingSystem);

            isMonaural = model.CurrentHearingSystem.GetPairedHearingInstruments().Count < 2;

            connectivity.ConnectivityTypeChanged += Connectivity_ConnectivityTypeChanged;
            battery.BatteryChanged += Battery_BatteryChanged;

            // Connection and hearing-aid battery are evaluated once, so the items and the tracking
            // event report the same two values.
            bool connected = hearingSystem.HearingSystemFullyConnected();
            bool battOK = IsHIBattOK();
            SetHIConnnectedItem(connected);
            SetHIPoweredItem(battOK);
            SetMobilePoweredItem(MobilePowerOK);
            SetInternetItem(InternetEnabled);
            SetMicrophoneItem(MicrophoneGranted);
            SetCameraItem(CameraGranted);

            // Logs six booleans. Permissions are compared with Granted, so Unknown is reported as
            // false, and each permission is queried again here.
            _tracker.GetEvent<ILiveAssistanceEvent>().ChecklistOpened
                    (connected, battOK, MobilePowerOK, InternetEnabled, MicrophoneGranted == PermissionStatus.Granted, CameraGranted == PermissionStatus.Granted);

            CheckLabel = new LabelViewModel()
            {
                Text = new StringsIds("LiveAssistanceHeader"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionLeft
            };
            BodyTopLabel = new LabelViewModel()
            {
                Text = new StringsIds("LiveAssistanceSchedule"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };
            BodyBottomLabel = new LabelViewModel()
            {
                Text = new StringsIds("LiveAssistanceDispenser"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };
            PageHeader = new LabelViewModel
            {
                Text = new StringsIds("MyCyvezoAssistMenuTitleLiveAssistance"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HeaderCenter
            };
            // The header title uses the same string id as PageHeader.
            HeaderViewModel = HeaderViewModelFactory.CreateHeader(new StringsIds("MyCyvezoAssistMenuTitleLiveAssistance"), ColorStyles.Light)
                                                    .AddCloseButton(this);
            // When the app returns to the foreground, only the microphone and camera items and the
            // badge are refreshed. This picks up permission changes made outside the app.
            DidBecomeActiveCommand = new MvxCommand(UpdatePermissionItems);
            CloseViewCommand = new MvxCommand(()
                                              =>
                                              {
                                                  Close(this);
                                              });
            // Refreshes the permissions badge once when the screen is built; UpdatePermissionItems
            // refreshes it again on each return to the foreground.
            _permissionsBadgeManager.Update();

            CloseButton = new ButtonViewModel
            {
                UITestID = UITestIDs.LiveAssistanceCheckListCloseButton
            };
            // Records in user settings that the checklist view has been entered.
            _persistenceManager.SetUserSetting("settings.voip.HasUserEnteredCheckListView", true);

            // The returned task is not awaited, so the constructor finishes while the permission
            // flow continues asynchronously.
            ForceExecutePermissionRule();
        }



        /// <summary>
        /// The first call creates the item, with its top label chosen from isMonaural. The icon and
        /// bottom label evaluate the connection themselves, so they match StatusOK only when
        /// callers pass HearingSystemFullyConnected(), as every caller here does.
        /// </summary>
        void SetHIConnnectedItem(bool hearingSystemOK)
        {
            if (HearingAidsConnectedItem == null)
            {
                HearingAidsConnectedItem = new LiveAssistanceChecklistItemViewModel();
                HearingAidsConnectedItem.TopLabel = new LabelViewModel
                {
                    Text = new StringsIds((isMonaural) ? "LiveAssistanceCheckboxHiBody" : "LiveAssistanceCheckboxHiBodySingle"),
                    FontStyle = BoldedCenter
                };
            }
            HearingAidsConnectedItem.StatusOK = hearingSystemOK;
            HearingAidsConnectedItem.Icon = ConnectedGraphic;
            HearingAidsConnectedItem.BottomLabel = EvalConnectionLabel();
        }
        /// <summary>
        /// Same lazy pattern as the connection item, but not clickable. The icon and label
        /// re-evaluate IsHIBattOK instead of using batteryOK.
        /// </summary>
        void SetHIPoweredItem(bool batteryOK)
        {
            
            if (HearingAidsPoweredItem == null)
            {
                HearingAidsPoweredItem = new LiveAssistanceChecklistItemViewModel();
                HearingAidsPoweredItem.TopLabel = new LabelViewModel()
                {
                    Text = new StringsIds((isMonaural) ? "LiveAssistanceCheckboxHiBody" : "LiveAssistanceCheckboxHiBodySingle"),
                    FontStyle= BoldedCenter
                };
                HearingAidsPoweredItem.Clickable = false;
            }
            HearingAidsPoweredItem.StatusOK = batteryOK;
            HearingAidsPoweredItem.Icon = HIPoweredGraphic;
            HearingAidsPoweredItem.BottomLabel = EvalHIBattLevelLabel();
        }
        /// <summary>
        /// StatusOK comes from the caller, while the bottom label reads the plugin's current
        /// percent. In Battery_BatteryChanged the two come from different sources: the event args
        /// and the plugin.
        /// </summary>
        void SetMobilePoweredItem(bool batteryOK)
        {
            if (MobileDeviceItem == null)
            {
                MobileDeviceItem = new LiveAssistanceChecklistItemViewModel();
                MobileDeviceItem.TopLabel = new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxDeviceBody"),
                    FontStyle = BoldedCenter
                };
                MobileDeviceItem.Clickable = false;
            }
            MobileDeviceItem.StatusOK = batteryOK;
            MobileDeviceItem.Icon = MobilePoweredGraphic;
            MobileDeviceItem.BottomLabel = EvalMobilePowerLabel(battery.RemainingChargePercent);
        }
        /// <summary>
        /// Status and bottom label both come from internetEnabled, while the icon re-reads
        /// InternetEnabled itself.
        /// </summary>
        void SetInternetItem(bool internetEnabled)
        {
            if (InternetItem == null)
            {
                InternetItem = new LiveAssistanceChecklistItemViewModel();
                InternetItem.TopLabel = new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxLowNetTitle"),
                    FontStyle= BoldedCenter
                };
                InternetItem.Clickable = false;
            }
            InternetItem.StatusOK = internetEnabled;
            InternetItem.Icon = InternetGraphic;
            InternetItem.BottomLabel = EvalInternetLabel(internetEnabled);
        }
        /// <summary>
        /// Clickable, with a tap command whose CanExecute, CanLaunchMic, allows it only while the
        /// microphone is not Granted.
        /// </summary>
        void SetMicrophoneItem(PermissionStatus micGranted)
        {
            if (MicrophoneItem == null)
            {
                MicrophoneItem = new LiveAssistanceChecklistItemViewModel();
                MicrophoneItem.TopLabel = new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxMicTitle"),
                    FontStyle=BoldedCenter
                };
                MicrophoneItem.Clickable = true;
                // Microphone and camera share LaunchDialog, which always considers both
                // permissions together.
                MicrophoneItem.DialogLaunchCommand = new MvxCommand(LaunchDialog, CanLaunchMic);
            }
            MicrophoneItem.StatusOK = micGranted == PermissionStatus.Granted;
            MicrophoneItem.Icon = MicrophoneGraphic;
            MicrophoneItem.BottomLabel = PermissionsGrantedLabel(micGranted);
        }
        void SetCameraItem(PermissionStatus camGranted)
        {
            if (CameraItem == null)
            {
                CameraItem = new LiveAssistanceChecklistItemViewModel();
                CameraItem.TopLabel = new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxCamTitle"),
                    FontStyle= BoldedCenter
                };
                CameraItem.Clickable = true;
                CameraItem.DialogLaunchCommand = new MvxCommand(LaunchDialog, CanLaunchCam);
            }
            CameraItem.StatusOK = camGranted == PermissionStatus.Granted;
            CameraItem.Icon = CameraGraphic;
            CameraItem.BottomLabel = PermissionsGrantedLabel(camGranted);
        }
        /// <summary>
        /// Called from DidBecomeActiveCommand. The existing items are refreshed in place, so their
        /// commands and top labels stay the same.
        /// </summary>
        void UpdatePermissionItems()
        {
            SetMicrophoneItem(MicrophoneGranted);
            SetCameraItem(CameraGranted);
            _permissionsBadgeManager.Update();
        }

        /// <summary>
        /// On iOS the rule runs here only when IsMatchAsync reports a match. This method is async
        /// void, so callers cannot await it or observe its exceptions.
        /// </summary>
        protected async override void InitFromBundle(IMvxBundle parameters)
        {
            base.InitFromBundle(parameters);
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (await permissionRule.IsMatchAsync())
                {
                    await permissionRule.ExecuteAsync();
                }
            }
        }

        /// <summary>
        /// Runs only when the garbage collector finalizes the instance. It does not touch the
        /// connectivity or battery plugin events; those are removed in ViewDestroy.
        /// </summary>
        ~LiveAssistanceChecklistViewModel()
        {
            ChargingManager.UpdateChargingStatusChanged -= UpdateChargingStatus;
            DetachFromHearingSystem(hearingSystem);
        }

        /// <summary>
        /// Undoes every subscription made in the constructor and in AttachToHearingSystem,
        /// including the currently attached hearing system.
        /// </summary>
        public override void ViewDestroy()
        {
            connectivity.ConnectivityTypeChanged -= Connectivity_ConnectivityTypeChanged;
            battery.BatteryChanged -= Battery_BatteryChanged;
            ChargingManager.UpdateChargingStatusChanged -= UpdateChargingStatus;
            this.model.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
            DetachFromHearingSystem(hearingSystem);
            base.ViewDestroy();
        }
        /// <summary>
        /// Each evaluation queries the camera permission again.
        /// </summary>
        bool CanLaunchCam()
        {
            return CameraGranted != PermissionStatus.Granted;
        }
        bool CanLaunchMic()
        {
            return MicrophoneGranted != PermissionStatus.Granted;
        }
        /// <summary>
        /// Both statuses are read fresh when the item is tapped. The branch then depends on the
        /// platform, the phone-account state on Android and a stored onboarding setting.
        /// </summary>
        private async void LaunchDialog()
        {
            PermissionStatus micStatusInCurrentBuild = await Permissions.CheckStatusAsync<Permissions.Microphone>();
            PermissionStatus camStatusInCurrentBuild = await Permissions.CheckStatusAsync<Permissions.Camera>();
            
            // On iOS, the settings dialog appears only when neither permission is Unknown and at
            // least one is Denied. For example, microphone Granted and camera Denied shows the
            // dialog, while microphone Unknown and camera Denied runs the rule.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                //This is only for iOS, as iOS will always  have a unknown unless the user has the app closed
                //while the permission dialog for one or more permissions isn't dealt with yet.
                if (!AnyUnknownPermissions)
                {
                    //If ANY permission is denied
                    if (micStatusInCurrentBuild == PermissionStatus.Denied || camStatusInCurrentBuild == PermissionStatus.Denied)
                    {
                        ShowSettingsDeepLinkDialog();
                        return;
                    }
                }
                // Reached on iOS when no permission is Denied or when one is still Unknown.
                await permissionRule.ExecuteAsync();
            }
            else if (_droidVoipCallingPrepManager.IsRunningOnAndroidNougat() && !_droidVoipCallingPrepManager.IsPhoneAccountEnabledOnNougat())
            {
                // The callback receives whether the phone account was enabled. If it was not,
                // nothing further happens. If it was, the rule runs and the statuses are read
                // again, and a Denied camera or microphone then leads to the settings dialog.
                _droidVoipCallingPrepManager.EnableCallingAccountOnAndroidNougat(async delegate (bool IsPhoneAccountEnabled)
                {
                    if (IsPhoneAccountEnabled)
                    {
                        await permissionRule.ExecuteAsync();
                        PermissionStatus CamPermGrantedAfterEnablePhoneAccount = await Permissions.CheckStatusAsync<Permissions.Camera>();
                        PermissionStatus MicPermGrantedAfterEnablePhoneAccount = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                        if (CamPermGrantedAfterEnablePhoneAccount == PermissionStatus.Denied || MicPermGrantedAfterEnablePhoneAccount == PermissionStatus.Denied)
                            ShowSettingsDeepLinkDialog();
                    }
                });
            }
            else
            {
                // On other non-iOS paths the stored onboarding setting decides: the rule runs when
                // it is false, and the settings dialog appears when it is true.
                if (!_persistenceManager.GetUserSettingAsBool("settings.onboarding.NativePermissionDialogAllowed"))
                {
                    await permissionRule.ExecuteAsync();
                }
                else
                {
                    ShowSettingsDeepLinkDialog();
                }
            }
        }
        /// <summary>
        /// Called once from the constructor. On iOS the rule runs only while a permission is
        /// Unknown. Elsewhere it runs when the rule matches; otherwise the phone-call and
        /// phone-account checks follow.
        /// </summary>
        async Task ForceExecutePermissionRule()
        {
            if(DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (AnyUnknownPermissions)
                {
                    await permissionRule.ExecuteAsync();
                }
            }
            else
            {
                bool isMatch = await permissionRule.IsMatchAsync();
                if(isMatch)
                {
                    await permissionRule.ExecuteAsync();
                }
                else
                {
                    await AnswerPhoneCallPermissionOrEnablePhoneAccount();
                }
            }
        }

        /// <summary>
        /// Reached only on non-iOS platforms when the permission rule did not match.
        /// </summary>
        private async Task AnswerPhoneCallPermissionOrEnablePhoneAccount()
        {
            PermissionStatus camStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
            PermissionStatus micStatus = await Permissions.CheckStatusAsync<Permissions.Microphone>();

            if (_droidVoipCallingPrepManager.IsRunningOnAndroidNougat())
            {
                // On Nougat, a disabled phone account or a Denied camera or microphone triggers
                // the next step. The phone-account state is passed on as Granted or Denied. For
                // example, an enabled account with a denied camera passes Granted, which gives the
                // general dialog text.
                if (!_droidVoipCallingPrepManager.IsPhoneAccountEnabledOnNougat() || camStatus == PermissionStatus.Denied || micStatus == PermissionStatus.Denied)
                {
                    await GotoSettingsOrExecutePermissionRule(_droidVoipCallingPrepManager.IsPhoneAccountEnabledOnNougat() ? PermissionStatus.Granted : PermissionStatus.Denied);
                }
            }
            else
            {
                // Elsewhere only a Denied phone permission triggers anything; Granted or Unknown
                // lead to no action.
                PermissionStatus phonePermissonStatus = await Permissions.CheckStatusAsync<Permissions.Phone>();
                if (phonePermissonStatus == PermissionStatus.Denied)
                {
                    await GotoSettingsOrExecutePermissionRule(phonePermissonStatus);
                }
            }
        }

        /// <summary>
        /// Despite its name, the parameter is Denied either because the phone permission was denied
        /// or because the Nougat phone account is disabled. When the onboarding setting is false,
        /// the rule runs regardless of the status.
        /// </summary>
        private async Task GotoSettingsOrExecutePermissionRule(PermissionStatus phonePermissionStatus)
        {
            if (_persistenceManager.GetUserSettingAsBool("settings.onboarding.NativePermissionDialogAllowed"))
            {
                if (phonePermissionStatus == PermissionStatus.Denied)
                {
                    ShowSettingsDeepLinkDialog(true);
                }
                else
                {
                    ShowSettingsDeepLinkDialog();
                }
            }
            else
            {
                await permissionRule.ExecuteAsync();
            }
        }

        /// <summary>
        /// Shows a two-button vertical dialog. The settings button logs the current permission
        /// state and then calls HandleGotoSettingsAction, and the cancel button does nothing. The
        /// body is the phone-call text when isAnswerPhoneCallString is true, and otherwise the
        /// general body, a blank line and the permissions title.
        /// </summary>
        void ShowSettingsDeepLinkDialog(bool isAnswerPhoneCallString = false)
        {
            var goToSettings = new MvxCommand(() =>
            {
                _tracker.GetEvent<ILiveAssistanceEvent>().NativeSettingsOpened(MicrophoneGranted == PermissionStatus.Granted, CameraGranted == PermissionStatus.Granted);
                HandleGotoSettingsAction();
            });

            var stayInApp = new MvxCommand(() =>
            {
                return;
            });

            var dialogButtons = new[] {
                        DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("LiveAssistanceNotificationGoToSettingsButton"), goToSettings),
                        DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("FavoriteDetailsButtonCancel"), stayInApp)
                    };

            // Sets bold weight on the Button2 style value and assigns it to the settings button
            // label.
            FontStyle FirstButton = SharedThemeManager.LightTheme.FontStyles.Button2;
            FirstButton.Weight = "Bold";
            dialogButtons[0].Label.FontStyle = FirstButton;
            StringsIds bodyString = (isAnswerPhoneCallString) ? new StringsIds ("LiveAssistanceNotificationBodyPhoneCalls") 
                : new StringsIds ("LiveAssistanceNotificationBody") + Environment.NewLine + Environment.NewLine + new StringsIds ("LiveAssistancePermissionsTitle"); 

            DialogViewModel.ShowDialog(
                        new StringsIds("LiveAssistanceNotificationTitle"),
                        bodyString,
                        dialogButtons,
                        orientation: GNOrientation.Vertical,
                        uitestid: UITestIDs.DialogBoxAreYouSure);
        }

        /// <summary>
        /// On Android Nougat with the phone account disabled, the account is enabled first. The
        /// settings open only if that succeeded and the camera or microphone is then Denied. In
        /// every other case the app settings open directly.
        /// </summary>
        void HandleGotoSettingsAction()
        {
            if(DeviceInfo.Platform == DevicePlatform.Android && _droidVoipCallingPrepManager.IsRunningOnAndroidNougat() && !_droidVoipCallingPrepManager.IsPhoneAccountEnabledOnNougat())
            {
                _droidVoipCallingPrepManager.EnableCallingAccountOnAndroidNougat(async delegate (bool IsPhoneAccountEnabled)
                {
                    if (IsPhoneAccountEnabled)
                    {
                        PermissionStatus camPermGrantedAfterEnablePhoneAccount = await Permissions.CheckStatusAsync<Permissions.Camera>();
                        PermissionStatus micPermGrantedAfterEnablePhoneAccount = await Permissions.CheckStatusAsync<Permissions.Microphone>();
                        if (camPermGrantedAfterEnablePhoneAccount == PermissionStatus.Denied || micPermGrantedAfterEnablePhoneAccount == PermissionStatus.Denied)
                            _crossPlatformPermissions.OpenAppSettings();
                    }
                });
            }
            else
            {
                _crossPlatformPermissions.OpenAppSettings();
            }
        }

        #region Update VM functions
        /// <summary>
        /// Only re-raises notifications on the existing item. StatusOK, Icon and BottomLabel are
        /// not recomputed here; they change only through SetHIPoweredItem.
        /// </summary>
        void UpdateChargingStatus(object sender, EventArgs e)
        {
            //We can just asume that the HIPowered item can tell we need an update.
            HearingAidsPoweredItem.RaiseAllPropertiesChanged();
        }

        /// <summary>
        /// Detaching from the old system before attaching to the new one ensures that no handlers
        /// stay on instruments no longer shown. The items are refreshed only by the next instrument
        /// or configuration event.
        /// </summary>
        void OnCurrentHearingSystemChanged(Model.IHearingSystem oldHearingSystem, Model.IHearingSystem newHearingSystem)
        {
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        /// <summary>
        /// Subscribes to both HILeft and HIRight, so both must be non-null. isMonaural is
        /// recomputed, but the top labels of existing items are not rebuilt.
        /// </summary>
        void AttachToHearingSystem(Model.IHearingSystem newHearingSystem)
        {
            this.hearingSystem = newHearingSystem;
            this.hearingSystem.HILeft.PropertyChanged += OnHiPropertyChanged;
            this.hearingSystem.HIRight.PropertyChanged += OnHiPropertyChanged;
            this.hearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;

             isMonaural = hearingSystem.GetPairedHearingInstruments().Count < 2;
        }

        /// <summary>
        /// Mirrors AttachToHearingSystem. It is called from OnCurrentHearingSystemChanged,
        /// ViewDestroy and the finalizer.
        /// </summary>
        void DetachFromHearingSystem(Model.IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
        }

        /// <summary>
        /// A State change refreshes both hearing-aid items, because IsHIBattOK depends on the
        /// connection. A BatteryLevel change refreshes only the powered item, and other property
        /// names are ignored. Battery values themselves come from ChargingManager.
        /// </summary>
        void OnHiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "State")
            {
                SetHIConnnectedItem(hearingSystem.HearingSystemFullyConnected());
                SetHIPoweredItem(IsHIBattOK());
            }

            if (e.PropertyName == "BatteryLevel")
            {
                SetHIPoweredItem(IsHIBattOK());
            }
        }

        /// <summary>
        /// Refreshes the connection item only while the system is fully connected. Disconnections
        /// reach the item through State changes in OnHiPropertyChanged.
        /// </summary>
        void OnHearingSystemConfigurationChanged(Model.HearingSystemConfiguration hearingSystemConfiguration)
        {
            if (hearingSystem.HearingSystemFullyConnected())
            {
                SetHIConnnectedItem(hearingSystem.HearingSystemFullyConnected());
            }
        }

        /// <summary>
        /// When the system is not fully connected the result is true, so the powered item does not
        /// also report low battery. For example, with LeftAndRight and the left level Empty, the
        /// result is false. Any configuration other than the three listed also yields false.
        /// </summary>
        bool IsHIBattOK()
        {
            if (!hearingSystem.HearingSystemFullyConnected())
            {
                return true;
            }

            Model.HearingSystemConfiguration configuration = hearingSystem.GetHearingSystemConfiguration();
            bool leftOK = ChargingManager.LeftBatteryLevel > BatteryLevel.Empty;
            bool rightOK = ChargingManager.RightBatteryLevel > BatteryLevel.Empty;

            return (configuration == Model.HearingSystemConfiguration.Left && leftOK) ||
                    (configuration == Model.HearingSystemConfiguration.Right && rightOK) ||
                    (configuration == Model.HearingSystemConfiguration.LeftAndRight && leftOK && rightOK);
        }

        /// <summary>
        /// The text follows IsHIBattOK, so a disconnected system shows the normal power text.
        /// </summary>
        LabelViewModel EvalHIBattLevelLabel()
        {
            if (IsHIBattOK())
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxPowerTitle"),
                    FontStyle = BodyCentered
                };
            }
            else
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxLowPowerTitle"),
                    FontStyle = BodyCentered
                };
            }
        }
        /// <summary>
        /// Hearing-aid and internet items share the same connected text id; only their
        /// not-connected texts differ.
        /// </summary>
        LabelViewModel EvalConnectionLabel()
        {
            if (hearingSystem.HearingSystemFullyConnected())
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxConnectTitle"),
                    FontStyle = BodyCentered
                };
            }
            else
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxNoConnectTitle"),
                    FontStyle = BodyCentered
                };
            }
        }
        LabelViewModel EvalInternetLabel(bool connected)
        {
            if (connected)
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxConnectTitle"),
                    FontStyle = BodyCentered
                };
            }
            else
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxNoConBody"),
                    FontStyle = BodyCentered
                };
            }
        }
        /// <summary>
        /// For example, 21 gives the normal power text and 20 gives the low-power text, matching
        /// the threshold used for StatusOK.
        /// </summary>
        LabelViewModel EvalMobilePowerLabel(int percent)
        {
            if (percent > DeviceLowPowerLevel)
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxPowerTitle"),
                    FontStyle = BodyCentered
                };
            }
            else
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("LiveAssistanceCheckboxLowPowerTitle"),
                    FontStyle = BodyCentered
                };
            }
        }
        /// <summary>
        /// Unknown and any other status share the same text. Only Granted and Denied have their own
        /// text.
        /// </summary>
        LabelViewModel PermissionsGrantedLabel(PermissionStatus status)
        {
            switch (status)
            {
                case PermissionStatus.Granted:
                    return new LabelViewModel
                    {
                        Text = new StringsIds("LiveAssistanceCheckboxPermYesBody"),
                        FontStyle = BodyCentered
                    };
                case PermissionStatus.Denied:
                    return new LabelViewModel
                    {
                        Text = new StringsIds("LiveAssistanceCheckboxPermNotBody"),
                        FontStyle = BodyCentered
                    };
                case PermissionStatus.Unknown:
                    return new LabelViewModel
                    {
                        Text = new StringsIds("LiveAssistanceCheckboxPermWhatBody"),
                        FontStyle = BodyCentered
                    };
                default:
                    return new LabelViewModel
                    {
                        Text = new StringsIds("LiveAssistanceCheckboxPermWhatBody"),
                        FontStyle = BodyCentered
                    };
            }
        }
        #endregion
        #region Event handlers (expansion for battery and connectivity
        /// <summary>
        /// The event args are ignored, and the plugin's current connection types are read again
        /// instead.
        /// </summary>
        void Connectivity_ConnectivityTypeChanged(object sender, ConnectivityTypeChangedEventArgs e)
        {
            SetInternetItem(InternetEnabled);
        }

        /// <summary>
        /// StatusOK uses the percent from the event args, while SetMobilePoweredItem builds the
        /// label from the plugin's current percent.
        /// </summary>
        void Battery_BatteryChanged(object sender, BatteryChangedEventArgs e)
        {
            SetMobilePoweredItem(e.RemainingChargePercent > DeviceLowPowerLevel);
        }

        #endregion
    }
}
