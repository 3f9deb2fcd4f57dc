/*
 * First entry-flow screen, guiding the user through pairing hearing instruments in the phone's
 * settings with a checklist of labels and icons and a button to reboot-video help. It moves the
 * flow on by itself. A pairing-provider change to any configuration other than NONE sends Next. A
 * Bluetooth state change sends Auto when, after a one-second pause, Bluetooth is on and
 * instruments are paired at OS level. On app resume with nothing paired it shows a single
 * please-pair dialog, which a later pairing change closes, and the pairing handler is attached and
 * detached together with the base handlers.
 */
using System;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.EntryFlow.Elements;
using Gandalf.ViewModels.EntryFlow.StateMachine;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using BLE;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowWelcomeViewModel : EntryFlowViewModel
    {
        #region Fields

        /// <summary>
        /// True while the please-pair dialog is open; it stops repeated resumes from opening a
        /// second copy and tells the pairing handler whether there is a dialog to close.
        /// </summary>
        private bool _pleasePairInSettingsDialogIsVisible = false;
        /// <summary>
        /// Set while OnBleManagerStateChanged waits, so Bluetooth events that arrive in that time
        /// are dropped.
        /// </summary>
        private bool isNavigating;

        #endregion Fields

        #region EntryFlowViewModel overriden methods 

        protected override void OnInit()
        {
            // Cleared on each init so Bluetooth handling starts unblocked.
            isNavigating = false;
            // The Next button is offered only when the connection manager is configured to scan
            // for discovery and the flow is not in the ShowPair state.
            if (Mvx.GetSingleton<Model.IConnectionManagerConfiguration>().UseScanForDiscovery &&
            StateMachine.CurrentState != EntryFlowStateEnum.ShowPair)
            {
                Buttons.Add(CreateNextButton(Alignment.Right));
            }
            ConfigureCancelButton(true);
            ShowReboot = new MvxCommand(() =>
            {
                NavigationHelper.ShowViewModel<EntryFlowRebootVideoOptionsViewModel>();
            });
            ChargingButton = ButtonViewModelFactory.CreateButton("icon_status_default_s", new StringsIds("GCWelcomeIOSButtonText"), ShowReboot, ColorStyles.Light);
            var labelFontStyle = SharedThemeManager.LightTheme.FontStyles.Button1;

            labelFontStyle.TextColor = SharedThemeManager.LightTheme.Brand;
            ChargingButton.Label.FontStyle = labelFontStyle;
            ResetHIsInMFIConnect();
        }

        protected override void AttachEventHandlers()
        {
            base.AttachEventHandlers();
            Mvx.GetSingleton<Model.IPairingProvider>().OnPairingChanged += Provider_OnPairingChanged;
        }

        /// <summary>
        /// Unsubscribes in the reverse order of AttachEventHandlers, this screen's handler first
        /// and the base handlers after.
        /// </summary>
        protected override void DetachEventHandlers()
        {
            Mvx.GetSingleton<Model.IPairingProvider>().OnPairingChanged -= Provider_OnPairingChanged;
            base.DetachEventHandlers();
        }

        private void Provider_OnPairingChanged(object sender, EventArgs e)
        {
            // Any pairing configuration other than NONE counts as paired, and the dialog is closed
            // before the state machine receives Next.
            if (Mvx.GetSingleton<Model.IPairingProvider>().Configuration != Model.PairingConfiguration.NONE)
            {
                ClosePleasePairInSettingsDialogIfVisible();
                StateMachine.OnEvent(EntryFlowEventEnum.Next, this);
            }
        }
        #endregion

        #region View models

        public ButtonViewModel ChargingButton { get; set; }

        #endregion

        /// <summary>
        /// Opens the reboot video options screen; it is also the command behind ChargingButton.
        /// </summary>
        public MvxCommand ShowReboot { get; private set; }

        #region Labels

        /// <summary>
        /// Each label and icon getter below builds a new object on every read, so changes made to a
        /// returned object are not kept.
        /// </summary>
        public LabelViewModel TitleLabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCHeaderPairingYour").ToUpper(),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
                };
            }
        }

        public LabelViewModel CheckListItem1LabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCWelcomeIOSBodyGoToSettings"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
        }

        public LabelViewModel CheckListItem2LabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCWelcomeIOSBodyGoToGeneral"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
        }

        public LabelViewModel CheckListItem2IOS13LabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCWelcomeIOSBodyGoToGeneralIOS13"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
        }

        public LabelViewModel CheckListItem3LabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCWelcomeIOSBodyReboot"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
        }

        public LabelViewModel CheckListItem4LabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCWelcomeIOSBodyChooseYourHI"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
        }

        public LabelViewModel CheckListItem5LabelModel
        {
            get
            {
                return new LabelViewModel()
                {
                    Text = new StringsIds("GCWelcomeIOSBodyLeaveSettings"),
                    FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
                };
            }
        }

        #endregion
        #region ImageBoxes

        public IconViewModel CheckListItem1IconViewModel
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "icon_ios_settings_s",
                    NormalColor = GNColor.Empty
                };
            }
        }

        public IconViewModel CheckListItem2IconViewModel
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "icon_list_s",
                    NormalColor = SharedThemeManager.LightTheme.BackgroundDialog2
                };
            }
        }

        public IconViewModel CheckListItem3IconViewModel
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "con_hearingaid_left_s",
                    NormalColor = SharedThemeManager.LightTheme.BackgroundDialog2
                };
            }
        }

        public IconViewModel CheckListItem4IconViewModel
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "icon_dot_check_default_s",
                    NormalColor = SharedThemeManager.LightTheme.BackgroundDialog2
                };
            }
        }

        public IconViewModel CheckListItem5IconViewModel
        {
            get
            {
                return new IconViewModel()
                {
                    IconName = "brand_logo",
                    NormalColor = GNColor.Empty
                };
            }
        }

        #endregion

        /// <summary>
        /// This screen hides the wizard progress footer.
        /// </summary>
        protected override void SetupHeaderAndFooter()
        {
            HeaderTitle = new StringsIds("GCTitle");
            WizardStatus.ShowView = false;
        }

        protected override void StateMachine_AppStateChanged(object sender, bool hasResumed)
        {
            // Only a resume with no hearing instruments paired at OS level shows the dialog; any
            // other app state change does nothing here.
            if (hasResumed && !ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel())
            {
                ShowPleasePairInSettingsDialogIfNotVisible();
            }
        }

        /// <summary>
        /// Does nothing if the dialog is already open; pressing OK clears the flag so a later
        /// resume can show it again.
        /// </summary>
        private void ShowPleasePairInSettingsDialogIfNotVisible()
        {
            if (_pleasePairInSettingsDialogIsVisible)
                return;

            _pleasePairInSettingsDialogIsVisible = true;

            var okButton = DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ConnectivityButtonOK"), new MvxCommand(() =>
            {
                _pleasePairInSettingsDialogIsVisible = false;
            }), true);

            DialogViewModel.ShowDialog(new StringsIds("EntryFlowPairingPrepareTitle"), new StringsIds("GCErrorMsgNoPairedHi"), new DialogButtonViewModel[] { okButton }, uitestid: null);
        }

        private void ClosePleasePairInSettingsDialogIfVisible()
        {
            // The flag is cleared before closing, and Close is called only while the flag says
            // this screen's dialog is open.
            if (_pleasePairInSettingsDialogIsVisible)
            {
                _pleasePairInSettingsDialogIsVisible = false;
                DialogViewModel.Close();
            }
        }

        /// <summary>
        /// The decision uses BleManager.State read again after the pause rather than the state
        /// argument. For example, Bluetooth turns on and a second event that arrives 300 ms later
        /// is dropped. After 1000 ms, Auto is sent only if Bluetooth is still on and instruments
        /// are paired at OS level, and the flag is cleared either way.
        /// </summary>
        protected override async void OnBleManagerStateChanged(BLEState state)
        {
            // Nothing is done in the ShowPair state or while an earlier call is still waiting.
            if (StateMachine.CurrentState != EntryFlowStateEnum.ShowPair && this.isNavigating == false)
            {
                this.isNavigating = true;
                await WaitForHIToSettle();
                if (BleManager.State == BLEState.TurnedOn && ConnectionManager.AnyHearingInstrumentsPairedAtOSLevel())
                {
                    StateMachine.OnEvent(EntryFlowEventEnum.Auto, this);
                }
                this.isNavigating = false;
            }
        }

        /// <summary>
        /// Fixed one-second pause before the Bluetooth and pairing state are checked again.
        /// </summary>
        private async Task WaitForHIToSettle()
        {
            await Task.Delay(1000);
        }
    }
}
