/*
 * Tracks battery level and charging state for the left and right instruments of the current
 * hearing system and turns them into a home-screen disable state. It listens for property changes
 * on both instruments and re-attaches whenever the model switches hearing systems. Battery changes
 * update LeftBatteryLevel or RightBatteryLevel. Charger changes flip the side flags, which log a
 * tracking event and raise UpdateChargingStatusChanged when every configured side is charging.
 * BootFromCharging is set once all connected instruments charge and is cleared on attach or while
 * an instrument is connecting, and GetChargingHomeDisableState reads all of this state.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Common;
using Gandalf.Classes;
using Gandalf.ViewModels;
using Model;
using CyveZo.App.Tracking;
using CyveZo.App.Tracking.Gandalf.Extensions;
using CyveZo.App.Tracking.Gandalf.Events;

namespace Gandalf
{
    public class ChargingManager : IChargingManager
    {
        private IHearingModel _hearingModel;
        private IHearingSystem _hearingSystem;
        public IHearingInstrument HiLeft;
        public IHearingInstrument HiRight;
        public ITracker Tracker { get; }

        public BatteryLevel LeftBatteryLevel { get; private set; }

        public BatteryLevel RightBatteryLevel { get; private set; }

        private bool leftSideIsCharging;


        private bool rightSideIsCharging;

        /// <summary>
        /// Set when every connected instrument is charging; it lets GetChargingHomeDisableState
        /// return WaitForBoot after they leave the charger.
        /// </summary>
        private bool bootFromCharging;

        public event EventHandler UpdateChargingStatusChanged;

        /// <summary>
        /// Raises the event only when every side used by the configuration is charging; with a Pair
        /// configuration and only the left side charging, nothing is raised.
        /// </summary>
        public void OnUpdateChargingStatusChanged()
        {
            var hearingsystemSetup = _hearingSystem.GetHearingSystemConfiguration();

            if ((hearingsystemSetup == HearingSystemConfiguration.Left && LeftSideIsCharging) ||
                (hearingsystemSetup == HearingSystemConfiguration.Right && RightSideIsCharging) ||
                (hearingsystemSetup == HearingSystemConfiguration.Pair && RightSideIsCharging && LeftSideIsCharging))
            {
                UpdateChargingStatusChanged.Raise(this, EventArgs.Empty);
            }
        }

        public ChargingManager(IHearingModel hearingModel, ITracker tracker)
        {
            _hearingModel = hearingModel;
            _hearingModel.CurrentHearingSystemChanged += OnCurrentHearingSystemChanged;
            Tracker = tracker;
            AttachToHearingSystem(_hearingModel.CurrentHearingSystem);
        }

        ~ChargingManager()
        {
            _hearingModel.CurrentHearingSystemChanged -= OnCurrentHearingSystemChanged;
        }

        public bool AllCharging
        {
            get
            {
                var connectedHearingInstruments = _hearingSystem.GetConnectedHearingInstruments();
                // All on an empty sequence is true, so this check keeps "no connected instruments"
                // from counting as all charging.
                if (connectedHearingInstruments.Any())
                {
                    return connectedHearingInstruments.All(x => x.BatteryChargerState == HIBatteryChargerState.Charging);
                }
                return false;
            }
        }

        public bool AnyCharging
        {
            get
            {
                // Considers connected instruments only; false when none are connected.
                return _hearingSystem.GetConnectedHearingInstruments()
                    .Any(x => x.BatteryChargerState == HIBatteryChargerState.Charging);
            }
        }

        public bool BatteryChargingSupported
        {
            get
            {
                // Checks paired instruments, unlike AllCharging and AnyCharging, which check
                // connected ones.
                return _hearingSystem.GetPairedHearingInstruments()
                    .Any(x => x.BatteryChargingSupported);
            }
        }

        public bool LeftSideIsCharging
        {
            get
            {
                return leftSideIsCharging;
            }
            private set
            {
                // Assigning the same value is ignored, so the event check runs only on a real
                // change.
                if (leftSideIsCharging == value)
                {
                    return;
                }
                leftSideIsCharging = value;
                OnUpdateChargingStatusChanged();
            }
        }

        public bool RightSideIsCharging
        {
            get
            {
                return rightSideIsCharging;
            }
            private set
            {
                if (rightSideIsCharging == value)
                {
                    return;
                }
                rightSideIsCharging = value;
                OnUpdateChargingStatusChanged();
            }
        }

        public bool BootFromCharging
        {
            get { return bootFromCharging; }
            set
            {
                if (value != bootFromCharging)
                {
                    bootFromCharging = value;
                }
            }
        }

        private void OnCurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem)
        {
            // Unsubscribes from the old instruments before subscribing to the new ones, so events
            // from the old system no longer update this state.
            DetachFromHearingSystem(oldHearingSystem);
            AttachToHearingSystem(newHearingSystem);
        }

        private void AttachToHearingSystem(IHearingSystem newHearingSystem)
        {

            _hearingSystem = newHearingSystem;
            HiLeft = _hearingSystem.HILeft;
            HiRight = _hearingSystem.HIRight;
            HiLeft.PropertyChanged += OnHiPropertyChanged;
            HiRight.PropertyChanged += OnHiPropertyChanged;
            
            // Battery levels are read before charging states because OnChargingStateChanged logs
            // the current level with each change.
            OnBatteryLevelChanged(HiLeft);
            OnBatteryLevelChanged(HiRight);

            OnChargingStateChanged(HiLeft);
            OnChargingStateChanged(HiRight);
           
            // Cleared after OnChargingStateChanged, which may have set it if both instruments were
            // already charging, so a newly attached system starts without WaitForBoot.
            BootFromCharging = false;

            // Called explicitly because the side setters raise only on a change; if both sides
            // were already charging before the switch, the event still fires for the new system.
            OnUpdateChargingStatusChanged();
        }

        private void DetachFromHearingSystem(IHearingSystem oldHearingSystem)
        {
            oldHearingSystem.HILeft.PropertyChanged -= OnHiPropertyChanged;
            oldHearingSystem.HIRight.PropertyChanged -= OnHiPropertyChanged;

        }

        private void OnHiPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched as literal strings, so renaming either instrument
            // property stops these updates.
            var hi = sender as HearingInstrument;
            if (e.PropertyName == "BatteryChargerState")
            {
                OnChargingStateChanged(hi);
            }

            if (e.PropertyName == "BatteryLevel")
            {
                OnBatteryLevelChanged(hi);
            }
        }

        private BatteryLevel GetBatteryLevel(IHearingInstrument hi)
        {
            if (hi == null)
            {
                // A missing instrument counts as NotUsed.
                return BatteryLevel.NotUsed;
            }

            BatteryLevel batteryLevel;
            int value = hi.BatteryLevel;

            // If battery charging is not supported, the battery level should be derived from the state
            if (hi.BatteryChargingSupported == false)
            {
                // Without charging support the level comes from state and a coarse scale: not
                // paired gives NotUsed, and paired but not Ready gives NotConnected. A Ready
                // instrument maps 1 or less to Empty, 10 or more to Full, and anything between,
                // such as 5, to Half.
                if (hi.State == HearingInstrumentState.NotPaired)
                {
                    batteryLevel = BatteryLevel.NotUsed;
                }
                else if (hi.State != HearingInstrumentState.Ready)
                {
                    batteryLevel = BatteryLevel.NotConnected;
                }
                else if (value <= 1)
                {
                    batteryLevel = BatteryLevel.Empty;
                }
                else if (value >= 10)
                {
                    batteryLevel = BatteryLevel.Full;
                }
                else
                {
                    batteryLevel = BatteryLevel.Half;
                }
            }
            else
            {
                // With charging support the raw number is cast straight to the enum, so instrument
                // values must line up with BatteryLevel's numbering.
                batteryLevel = (BatteryLevel)value;
            }

            return batteryLevel;
        }

        public HomeDisableStateEnum GetChargingHomeDisableState()
        {
            // The checks run in order and the first match wins. All is true for an empty paired
            // list, so with no paired instruments this branch is taken.
            if (_hearingSystem.GetPairedHearingInstruments().All(x => x.State == HearingInstrumentState.Ready))
            {
                //Both are in Charger
                if (AllCharging && BatteryChargingSupported)
                {
                    //Any of them are not full
                    if ((LeftBatteryLevel != BatteryLevel.Full && LeftBatteryLevel != BatteryLevel.NotUsed) || (RightBatteryLevel != BatteryLevel.Full && RightBatteryLevel != BatteryLevel.NotUsed))
                    {
                        // NotUsed counts like Full here. For example, left Half and right NotUsed
                        // returns this value, while left Full and right NotUsed returns
                        // DisabledBatteriesFull.
                        return HomeDisableStateEnum.DisabledBatteriesCharging;
                    }

                    return HomeDisableStateEnum.DisabledBatteriesFull;
                }

                // Both are connected, but not charging from the charger
                if (BootFromCharging)
                {
                    return HomeDisableStateEnum.WaitForBoot;
                }

                return HomeDisableStateEnum.Enabled;
            }

            // One of the HI's are in the charger, and the other is ready - but not from charging
            if (_hearingSystem.GetPairedHearingInstruments().Any(x => x.State == HearingInstrumentState.Ready) && !BootFromCharging && !AnyCharging)
            {
                // Reached when at least one instrument is Ready, none is charging and no boot from
                // the charger is pending.
                return HomeDisableStateEnum.Enabled;
            }

            // One of the HI's are currently pairing, connecting or starting
            if (_hearingSystem.GetPairedHearingInstruments().Any(x => x.State == HearingInstrumentState.Connecting))
            {
                //Once they are placed in the charger, it should no longer show the ”boot from charger”
                BootFromCharging = false;
                // This branch clears BootFromCharging as a side effect, so later calls no longer
                // return WaitForBoot.
                return HomeDisableStateEnum.Connecting;
            }

            if (_hearingSystem.GetPairedHearingInstruments().Any(x => x.State == HearingInstrumentState.NotConnected))
            {
                if (BootFromCharging)
                {
                    return HomeDisableStateEnum.WaitForBoot;
                }
                return HomeDisableStateEnum.DisabledIssue;
            }

            if (LeftSideIsCharging && RightSideIsCharging)
            {
                // Unlike the first branch, NotUsed is not treated as full here, so any level other
                // than Full reports charging.
                if (LeftBatteryLevel != BatteryLevel.Full || RightBatteryLevel != BatteryLevel.Full)
                {
                    return HomeDisableStateEnum.DisabledBatteriesCharging;
                }
                return HomeDisableStateEnum.DisabledBatteriesFull;
            }

            // Returned when none of the earlier conditions hold.
            return HomeDisableStateEnum.NotSet;
        }

        private void OnBatteryLevelChanged(IHearingInstrument hi)
        {
            var batteryLevel = GetBatteryLevel(hi);
            // Any side other than Right is recorded as the left side.
            if (hi.Side == HearingInstrumentSide.Right)
            {
                RightBatteryLevel = batteryLevel;
            }
            else
            {
                LeftBatteryLevel = batteryLevel;
            }

        }

        private void OnChargingStateChanged(IHearingInstrument hi)
        {

            // Instruments without charging support never change the side flags, so their sides
            // stay not charging.
            if (!hi.BatteryChargingSupported)
            {
                return;
            }
            var isCharging = hi.BatteryChargerState == HIBatteryChargerState.Charging;

            if (hi.Side == HearingInstrumentSide.Right)
            {
                if (RightSideIsCharging != isCharging)
                {
                    RightSideIsCharging = isCharging;
                    // The tracker receives the battery level as an int and Charger or Battery
                    // according to the new flag; it fires only when the flag changes.
                    Tracker.ChargingEvent().BatteryChargingChanged(Side.Right, (int)RightBatteryLevel, RightSideIsCharging ? ChargingStatus.Charger : ChargingStatus.Battery);
                }
            }
            else
            {
                if (LeftSideIsCharging != isCharging)
                {
                    LeftSideIsCharging = isCharging;
                    Tracker.ChargingEvent().BatteryChargingChanged(Side.Left, (int)LeftBatteryLevel, LeftSideIsCharging ? ChargingStatus.Charger : ChargingStatus.Battery);
                }
            }

            if (AllCharging)
            {
                // Only ever set here; it is reset in AttachToHearingSystem and in the Connecting
                // branch of GetChargingHomeDisableState.
                BootFromCharging = true;
            }
        }
    }
}
