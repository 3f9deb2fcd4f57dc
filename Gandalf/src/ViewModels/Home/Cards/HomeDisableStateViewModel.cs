/*
 * Drives the home card shown while the hearing system is unusable: waiting for boot, connecting, a
 * connectivity issue, or batteries charging or full. Setting HomeDisableState first runs
 * ChangeBatteryFullyChargedState, which picks the icon and title and description labels, choosing
 * binaural or single wording from the current hearing system, and then stores and announces the
 * state. The constructor resolves the IHearingModel singleton that IsBinaural reads, sets empty
 * labels and picks the starting state from whether any instruments are connected.
 */
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.Classes;
using Gandalf.Utils;
using MvvmCross.Platform;
using Model;

namespace Gandalf.ViewModels.Home.Cards
{
    public class HomeDisableStateViewModel : MvxViewModel
    {
        #region Private Fields
        private string icon;
        private Gandalf.GNColor iconColor;
        private LabelViewModel chargingTitle;
        private LabelViewModel chargingDescription;
        /// <summary>
        /// Shared id used as the text wherever a state shows no title or description.
        /// </summary>
        private readonly StringsIds _emptyStringId = new StringsIds();
        private IHearingModel hearingModel;
        private bool isActive;
        private HomeDisableStateEnum homeDisableState;
        #endregion

        #region Public Properties

        public HomeDisableStateEnum HomeDisableState
        {
            get { return homeDisableState; }
            set
            {
                // Returning early on an unchanged state avoids rebuilding the labels.
                if (homeDisableState == value)
                {
                    return;
                }

                // Labels are rebuilt before the state is stored, so a view reacting to
                // HomeDisableState already finds the matching icon and texts.
                ChangeBatteryFullyChargedState(value);
                SetProperty(ref homeDisableState, value);
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (value != isActive)
                {
                    isActive = value;
                    RaisePropertyChanged(() => IsActive);
                }

            }
        }

        public string Icon
        {
            get
            {
                return icon;
            }
            // Icon, IconColor and both labels raise on every assignment, even with an unchanged
            // value.
            set
            {
                icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }

        public Gandalf.GNColor IconColor
        {
            get
            {
                return iconColor;
            }
            set
            {
                iconColor = value;
                RaisePropertyChanged(() => IconColor);
            }
        }

        public LabelViewModel ChargingTitle
        {
            get
            {
                return chargingTitle;
            }
            set
            {
                chargingTitle = value;
                RaisePropertyChanged(() => ChargingTitle);
            }
        }

        public LabelViewModel ChargingDescription
        {
            get
            {
                return chargingDescription;
            }
            set
            {
                chargingDescription = value;
                RaisePropertyChanged(() => ChargingDescription);
            }
        }

        /// <summary>
        /// Read afresh each time, so wording follows the hearing system current when a state is
        /// applied.
        /// </summary>
        public bool IsBinaural
        {
            get
            {
                return hearingModel.CurrentHearingSystem.GetHearingSystemConfiguration() == HearingSystemConfiguration.Binaural;
            }
        }
        #endregion

        #region Init

        public HomeDisableStateViewModel()
        {
            // Must come before the HomeDisableState assignment below, because choosing texts reads
            // IsBinaural, which uses hearingModel.
            hearingModel = Mvx.GetSingleton<IHearingModel>();

            // Set here so the labels are never null, since the WaitForBoot branch leaves them as
            // they were.
            ChargingTitle = Title(_emptyStringId);
            ChargingDescription = Description(_emptyStringId);
            IconColor = SharedThemeManager.DarkTheme.Background3;

            // Any connected instrument starts the card in WaitForBoot; none starts it in
            // DisabledBatteriesFull.
            HomeDisableState = hearingModel.CurrentHearingSystem.AnyConnectedHearingInstruments()
                ? HomeDisableStateEnum.WaitForBoot
                : HomeDisableStateEnum.DisabledBatteriesFull;
        }

        /// <summary>
        /// Builds a new label on each call, so every state change replaces the label instances
        /// rather than editing them.
        /// </summary>
        private LabelViewModel Title(StringsIds text)
        {
            return new LabelViewModel()
            {
                Text = text,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HomeChargingTitle
            };
        }

        private LabelViewModel Description(StringsIds text)
        {
            return new LabelViewModel()
            {
                Text = text,
                FontStyle = SharedThemeManager.LightTheme.FontStyles.HomeChargingDescription,
            };
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// IsActive is cleared first and only WaitForBoot sets it back, keeping the previous icon
        /// and texts. Example: DisabledBatteriesCharging on a binaural system gives
        /// "battery_charge" with HomeBatteryChargeTitle and HomeBatteryChargeText; on a single
        /// device the Single ids are used instead.
        /// </summary>
        public void ChangeBatteryFullyChargedState(HomeDisableStateEnum disableState)
        {
            IsActive = false;
            switch (disableState)
            {
                case HomeDisableStateEnum.WaitForBoot:
                    IsActive = true;

                    break;
                case HomeDisableStateEnum.Connecting:
                    // Connecting shows no icon and only a title.
                    Icon = null;
                    ChargingTitle = Title(new StringsIds("HomeBatteryConnectingTitle"));
                    ChargingDescription = Description(_emptyStringId);
                    break;
                case HomeDisableStateEnum.DisabledIssue:
                    // A connectivity issue shows the warning icon and a title only; the
                    // description is blanked.
                    Icon = "battery_warning";
                    ChargingTitle = Title(IsBinaural ? new StringsIds("ConnectivityMainTitle") : new StringsIds("ConnectivityMainTitleSingle"));
                    ChargingDescription = Description(_emptyStringId);
                    break;
                case HomeDisableStateEnum.DisabledBatteriesCharging:
                    Icon = "battery_charge";
                    ChargingTitle = Title(IsBinaural ? new StringsIds("HomeBatteryChargeTitle") : new StringsIds("HomeBatteryChargeTitleSingle"));
                    ChargingDescription = Description(IsBinaural ? new StringsIds("HomeBatteryChargeText") : new StringsIds("HomeBatteryChargeTextSingle"));
                    break;
                case HomeDisableStateEnum.DisabledBatteriesFull:
                    Icon = "battery_full";
                    ChargingTitle = Title(IsBinaural ? new StringsIds("HomeBatteryStatusTitle") : new StringsIds("HomeBatteryStatusTitleSingle"));
                    ChargingDescription = Description(IsBinaural ? new StringsIds("HomeBatteryStatusText") : new StringsIds("HomeBatteryStatusTextSingle"));
                    break;
                // Any other state clears the icon and both texts.
                default:
                    Icon = null;
                    ChargingTitle = Title(_emptyStringId);
                    ChargingDescription = Description(_emptyStringId);
                    break;
            }
            RaisePropertyChanged(() => Icon);
            RaisePropertyChanged(() => ChargingTitle);
            RaisePropertyChanged(() => ChargingDescription);
        }

        #endregion
    }
}
