/*
 * Holds the display state of a live assistance call screen: call buttons tagged with UI test ids,
 * a connecting spinner, info and error labels, and the progress and result of a remote fitting
 * install. Callers report progress through UpdateProgress with a fraction and the current hearing
 * system configuration. That call enables the matching side icons and rebuilds the progress label.
 * Assigning InstallResult ends the in-progress state and builds the result label and icon.
 * RemoteFittingAction chooses between the updating and the calibrating wording. Most properties
 * are plain auto-properties; only the slider value and the result raise change notifications.
 */
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using MvvmCross.Core.ViewModels;
using Model;

namespace Gandalf.ViewModels.OpenTok
{
    public class LiveAssistanceUIViewModel : BaseViewModel
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<LiveAssistanceUIViewModel>();

        private float _installProgressSliderValue;
        private bool _installResult;
        private IHearingModel _hearingModel;
        private HearingSystemConfiguration _hearingSystemConfigurationUsedForLoadBarIcons;

        public ButtonViewModel AudioButton { get; set; }
        public ButtonViewModel VideoButton { get; set; }
        public ButtonViewModel EndCallButton { get; set; }
        public ButtonViewModel ChatButton { get; set; }

        public IconViewModel InstallResultIcon { get; set; }

        public LabelViewModel ProgressLabel { get; set; }
        public LabelViewModel InfoDialogLabel { get; set; }
        public LabelViewModel ErrorMessageLabel { get; set; }
        public LabelViewModel InstallResultLabel { get; set; }
        public LabelViewModel InfoTextLabel { get; set; }

        public GNColor ProgressBarTintColor { get; set; }

        public RemoteFittingAction RemoteFittingAction { get; set; }

        /// <summary>
        /// Any assignment marks the install as running, even one that repeats the current value.
        /// </summary>
        public float InstallProgressSliderValue
        {
            get
            {
                return _installProgressSliderValue;
            }
            set
            {
                InstallInProgress = true;
                SetProperty(ref _installProgressSliderValue, value);
            }
        }

        public bool IsShowInfoDialog { get; set; }
        public bool SpinnerIsActive { get; set; }
        public bool InstallInProgress { get; set; }

        public bool InstallResult
        {
            get
            {
                return _installResult;
            }
            set
            {
                // The label and icon are built from the incoming value before it is stored, since
                // SetResultInfo takes it as a parameter rather than reading the field.
                InstallInProgress = false;
                SetResultInfo(value);
                SetProperty(ref _installResult, value);
            }
        }

        public bool RightHiEnabled { get; set; }
        public bool LeftHiEnabled { get; set; }

        /// <summary>
        /// Builds a new icon on every read, so no two bindings share one instance.
        /// </summary>
        public IconViewModel SpinnerIcon
        {
            get
            {
                return new IconViewModel
                {
                    IconName = "spinner_medium",
                    NormalColor = SharedThemeManager.LightTheme.Brand,
                    IsIndeterminate = true,
                };
            }
        }

        public IconViewModel HCPIcon
        {
            get
            {
                return new IconViewModel
                {
                    IconName = "tele_hcp",
                };
            }
        }

        public LiveAssistanceUIViewModel(IHearingModel hearingModel)
        {
            _hearingModel = hearingModel;

            AudioButton = new ButtonViewModel
            {
                UITestID = UITestIDs.LiveAssistanceAudioButton,
            };

            VideoButton = new ButtonViewModel
            {
                UITestID = UITestIDs.LiveAssistanceVideoButton,
            };

            EndCallButton = new ButtonViewModel
            {
                UITestID = UITestIDs.LiveAssistanceEndCallButton,
            };

            ChatButton = new ButtonViewModel
            {
                UITestID = UITestIDs.LiveAssistanceChatButton,
            };

            // Starts active together with the connecting text.
            SpinnerIsActive = true;

            InfoDialogLabel = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceMessageMute"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.CaptionCentered
            };

            ErrorMessageLabel = new LabelViewModel
            {
                Text = new StringsIds(),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };

            InfoTextLabel = new LabelViewModel
            {
                Text = new StringsIds("LiveAssistanceConnectingLabel"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyRight
            };

            ProgressBarTintColor = GNColor.FromHex("707070");
        }

        public void UpdateProgress(float percent, HearingSystemConfiguration hearingSystemConfiguration)
        {
            SetLoadBarIcons(hearingSystemConfiguration);

            UpdateProgressLabel(percent);
        }

        private void UpdateProgressLabel(float percent)
        {
            // A new label replaces the old one on each update. percent is a fraction: 0.456
            // becomes (int)45.6 = 45, so the text shows 45. Because the value is truncated, 0.999
            // shows 99 and only 1.0 shows 100.
            ProgressLabel = new LabelViewModel
            {
                Text = RemoteFittingAction == RemoteFittingAction.PERMORM_ON_SITE_FITTING
                            ? new StringsIds("LiveAssistanceUpdating").Format((int)(percent * 100))
                            : new StringsIds("AssistLiveCallCalibrating").Format((int)(percent * 100)),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyCentered
            };
        }

        private void SetResultInfo(bool result)
        {
            // Success shows the completed text for every action. Failure shows the failed text for
            // on-site fitting and the calibrating-failed text otherwise.
            InstallResultLabel = new LabelViewModel
            {
                Text = result
                        ? new StringsIds("LiveAssistanceCompleted")
                        : RemoteFittingAction == RemoteFittingAction.PERMORM_ON_SITE_FITTING
                            ? new StringsIds("LiveAssistanceFailed")
                            : new StringsIds("AssistLiveCallCalibratingFailed"),
                FontStyle = SharedThemeManager.LightTheme.FontStyles.BodyLeft
            };

            InstallResultIcon = new IconViewModel
            {
                IconName = result ? "icon_dot_check_selected_s" : "icon_dot_denei_selected_m",
                NormalColor = result
                    ? SharedThemeManager.LightTheme.Success
                    : SharedThemeManager.LightTheme.Alert,
                IsIndeterminate = true,
            };
        }

        public void SetLoadBarIcons(HearingSystemConfiguration hearingSystemConfiguration)
        {
            // Returns early when the configuration equals the last one handled, so repeated
            // progress reports leave the flags alone. The field starts at its type's default
            // value, so a first call with that value also returns early.
            if (_hearingSystemConfigurationUsedForLoadBarIcons == hearingSystemConfiguration)
                return;

            // Stored before the switch, so a configuration that matches no case is still
            // remembered and both flags keep their previous values.
            _hearingSystemConfigurationUsedForLoadBarIcons = hearingSystemConfiguration;

            switch (hearingSystemConfiguration)
            {
                // Each case enables the icon of the side that is fitted, so RightOnly enables the
                // right icon and LeftOnly the left one.
                case HearingSystemConfiguration.RightOnly:
                    RightHiEnabled = true;
                    LeftHiEnabled = false;
                    return;

                case HearingSystemConfiguration.LeftOnly:
                    RightHiEnabled = false;
                    LeftHiEnabled = true;
                    return;

                // Both sides are fitted, so both icons are enabled.
                case HearingSystemConfiguration.Binaural:
                    RightHiEnabled = true;
                    LeftHiEnabled = true;
                    return;
            }
        }
    }
}
