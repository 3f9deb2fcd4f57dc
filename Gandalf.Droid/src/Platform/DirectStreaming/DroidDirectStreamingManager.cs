/*
 * Tracks whether direct audio streaming to the hearing aids can be offered on this Android device.
 * It combines three conditions: OS support from BLEProfileProxyHelper, per-side streaming support
 * read from the connected hearing instruments, and whether the paired instruments are bonded as
 * ASHA devices; the last two are stored through the persistence manager. Hearing model events and
 * app state events feed the refresh methods. Whenever a stored value changes, PreconditionsChanged
 * raises DirectAudioStreamingMenuItemPreconditionsChanged with the combined result and sets a
 * badge.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using BLE;
using BLE.Droid;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.Managers.DirectStreamingManager;
using Model;
using Persistence;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Xamarin.Essentials;

namespace Gandalf.Droid.Platform.DirectStreaming
{
    [Android.Runtime.Preserve]
    public class DroidDirectStreamingManager : IDirectStreamingManager
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<DroidDirectStreamingManager>();

        private readonly IHearingModel _hearingModel;
        private readonly IPersistenceManager _persistenceManager;
        private readonly IConnectionManager _connectionManager;
        private readonly Model.Managers.IAppStateManager _appStateManager;
        private readonly IBadgeManager _badgeManager;
        private readonly CyveZo.App.Tracking.ITracker _tracker;
        private readonly Context _context;

        public event EventHandler<bool> DirectAudioStreamingMenuItemPreconditionsChanged;

        public DroidDirectStreamingManager(
            IHearingModel hearingModel,
            IPersistenceManager persistenceManager,
            IConnectionManager connectionManager,
            Model.Managers.IAppStateManager appStateManager,
            IBadgeManager badgeManager,
            CyveZo.App.Tracking.ITracker tracker)
        {
            // Every dependency is required; a null argument throws before any event is subscribed.
            _hearingModel = hearingModel ?? throw new ArgumentNullException(nameof(hearingModel));
            _persistenceManager = persistenceManager ?? throw new ArgumentNullException(nameof(persistenceManager));
            _connectionManager = connectionManager ?? throw new ArgumentNullException(nameof(connectionManager));
            _appStateManager = appStateManager ?? throw new ArgumentNullException(nameof(appStateManager));
            _badgeManager = badgeManager ?? throw new ArgumentNullException((nameof(badgeManager)));
            _tracker = tracker ?? throw new ArgumentNullException(nameof(tracker));

            // The application context backs both OS queries, IsOsSupportedHearingAids and
            // GetBondedHearingAidsAsync.
            _context = global::Android.App.Application.Context;

            // Handlers are attached before Initialize starts. Initialize is not awaited, so the
            // constructor returns before the first instrument reads and the bond check finish.
            Attach();
            _ = Initialize();
        }

        ~DroidDirectStreamingManager()
        {
            Detach();
        }

        private void Attach()
        {
            _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged += OnHearingSystemConfigurationChanged;
            _hearingModel.CurrentHearingSystem.HILeft.PropertyChanged += HiLeft_PropertyChanged;
            _hearingModel.CurrentHearingSystem.HIRight.PropertyChanged += HiRight_PropertyChanged;

            _appStateManager.AppStateChanged += AppStateManagerOnAppStateChanged;
        }

        private void Detach()
        {
            _hearingModel.CurrentHearingSystem.HearingSystemConfigurationChanged -= OnHearingSystemConfigurationChanged;
            _hearingModel.CurrentHearingSystem.HILeft.PropertyChanged -= HiLeft_PropertyChanged;
            _hearingModel.CurrentHearingSystem.HIRight.PropertyChanged -= HiRight_PropertyChanged;
        }

        private async Task Initialize()
        {
            // Device details are tracked even in demo mode, because this check comes before the
            // demo return.
            if (IsMobileDeviceSupportingStreaming())
            {
                TrackDeviceDetails();
            }

            if (DemoModeHelper.IsInDemoMode)
            {
                return;
            }

            // Read data from HIs
            if (_hearingModel.CurrentHearingSystem.HearingSystemFullyConnected())
            {
                // Instruments are queried one after another, each awaited before the next.
                foreach (var hearingInstrument in _hearingModel.CurrentHearingSystem.GetConnectedHearingInstruments())
                {
                    await UpdateHearingInstrumentSupportingStreaming(hearingInstrument);
                }
            }

            // Runs after all instrument queries, and also when the system is not fully connected.
            await ComparePairedHisWithBondedHis();
        }

        private void TrackDeviceDetails()
        {
            _tracker
                  .MobileDeviceSupportsStreamingEvent()
                  .DeviceSupported(
                      DeviceInfo.Manufacturer,
                      DeviceInfo.Model,
                      Build.Hardware,
                      Build.Id,
                      Build.VERSION.Release);
        }

        private async void AppStateManagerOnAppStateChanged(object sender, Model.Managers.AppStateChangedEventArgs appState)
        {
            if (DemoModeHelper.IsInDemoMode)
            {
                return;
            }

            // Only a change into focus triggers the bond check; losing focus and other state
            // changes are ignored.
            if (appState.IsAppFocusedChanged &&  appState.New.IsAppFocused)
            {
                await ComparePairedHisWithBondedHis();
            }
        }

        private async Task ComparePairedHisWithBondedHis()
        {
            var hearingAidsBondedCorrectly = false;

            var hearingAids = await BLEProfileProxyHelper.GetBondedHearingAidsAsync(_context);
            var bondedHearingAids = hearingAids?.ToList();

            // Without a bonded list, nothing is compared and the stored flag stays as it was.
            if (bondedHearingAids == null)
            {
                return;
            }

            // A bonded device matches a side when its GUID string is exactly equal, by ordinal
            // comparison, to that instrument's UUID.
            var hearingAidLeftDeviceGuid = bondedHearingAids.Any(deviceGuid => deviceGuid.ToString() == _hearingModel.CurrentHearingSystem.HILeft.UUID);
            var hearingAidRightDeviceGuid = bondedHearingAids.Any(deviceGuid => deviceGuid.ToString() == _hearingModel.CurrentHearingSystem.HIRight.UUID);

            switch (_hearingModel.CurrentHearingSystem.GetHearingSystemConfiguration())
            {
                case HearingSystemConfiguration.HIL:
                    hearingAidsBondedCorrectly = hearingAidLeftDeviceGuid;
                    break;
                case HearingSystemConfiguration.HIR:
                    hearingAidsBondedCorrectly = hearingAidRightDeviceGuid;
                    break;
                // Both sides must be bonded, so with only the left one bonded the result is false;
                // & combines the two flags, which are already computed.
                case HearingSystemConfiguration.HILandHIR:
                    hearingAidsBondedCorrectly = hearingAidLeftDeviceGuid & hearingAidRightDeviceGuid;
                    break;
                case HearingSystemConfiguration.None:
                    hearingAidsBondedCorrectly = false;
                    break;
                default:
                    // Any configuration outside the four cases throws, which ends the check
                    // without storing anything.
                    throw new ArgumentOutOfRangeException();
            }

            // Nothing is stored or raised when the result matches the stored flag, so repeated
            // focus changes stay silent.
            if (hearingAidsBondedCorrectly == IsHearingAidsBondedAsAsha())
            {
                return;
            }

            logger.Trace("AppStateManagerOnAppStateChanged: {0}", hearingAidsBondedCorrectly);

            _persistenceManager.SetHearingAidsBondedAsAsha(hearingAidsBondedCorrectly);
            PreconditionsChanged();
        }

        private void HiRight_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            // nameof yields just "State", so this reacts to any State change notification from the
            // right instrument.
            if (e.PropertyName == nameof(_hearingModel.CurrentHearingSystem.HIRight.State))
            {
                // The returned task is not awaited, so the handler returns while the streaming
                // check runs.
                StatePropertyChangedAsync(_hearingModel.CurrentHearingSystem.HIRight);
            }
        }

        private void HiLeft_PropertyChanged(object sender, global::System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_hearingModel.CurrentHearingSystem.HILeft.State))
            {
                StatePropertyChangedAsync(_hearingModel.CurrentHearingSystem.HILeft);
            }
        }

        private async Task StatePropertyChangedAsync(IHearingInstrument hearingInstrument)
        {
            logger.Trace("HI Streaming StatePropertyChanged.");

            // Only the PairedConnected state leads to a query; disconnecting and other states
            // leave the stored values untouched.
            if (hearingInstrument.State != HearingInstrumentState.PairedConnected)
            {
                return;
            }

            await UpdateHearingInstrumentSupportingStreaming(hearingInstrument);
        }

        private async Task UpdateHearingInstrumentSupportingStreaming(IHearingInstrument hearingInstrument)
        {
            var hearingAidStreamingSupported = false;
            
            var hearingInstrumentPlatform = _connectionManager.GetHIPlatformBindingForHI(hearingInstrument);

            try
            {
                // Without a platform binding, the side is treated as not supporting streaming,
                // which can overwrite a stored true with false.
                if (hearingInstrumentPlatform?.HIPlatform != null)
                {
                    hearingAidStreamingSupported = await hearingInstrumentPlatform.HIPlatform.IsAshaStreamingSupported();
                }

                // Values are stored per side, so the left and right instruments are tracked
                // separately; an unchanged value ends the method here without an event.
                if (hearingAidStreamingSupported == _persistenceManager.GetHearingAidStreamingSupported(hearingInstrument.Side))
                {
                    return;
                }

                logger.Trace("HI Streaming state changed: {0}", hearingAidStreamingSupported ? "Supported" : "Not supported");

                _persistenceManager.SetHearingAidStreamingSupported(hearingInstrument.Side, hearingAidStreamingSupported);
                PreconditionsChanged();
            }
            catch (BLEDeviceDisconnectedException)
            {
                logger.Trace("HI is not connected - not able to get Gatt services.");
            }
        }

        private void OnHearingSystemConfigurationChanged(HearingSystemConfiguration hearingSystemConfiguration)
        {
            // Only the move to None clears the stored per-side values, and the clear raises no
            // precondition event.
            if (hearingSystemConfiguration == HearingSystemConfiguration.None)
            {
                // Disconnect flow.
                _persistenceManager.ClearHearingAidStreamingSupportedValues();
            }
        }

        private void PreconditionsChanged()
        {
            // The three conditions are combined with short-circuit &&. For example, stored support
            // true and OS support true but no ASHA bond gives false. The logged values are read
            // again separately.
            var hearingAidsSupportsStreaming = IsHearingSystemSupportingStreaming()
                             && IsMobileDeviceSupportingStreaming()
                             && IsHearingAidsBondedAsAsha();

            logger.Trace("Preconditions streaming support state: Hearing Aids {0}, Mobile device {1}, Bonded {2}", IsHearingSystemSupportingStreaming(), IsMobileDeviceSupportingStreaming(), IsHearingAidsBondedAsAsha());

            DirectAudioStreamingMenuItemPreconditionsChanged?.Invoke(this, hearingAidsSupportsStreaming);
            // Each change passes count 1 for the DirectAudioStreamingCountKey badge, whether the
            // combined result is true or false.
            _badgeManager.SetCount(1, "DirectAudioStreamingCountKey");
        }

        #region IDirectStreamingManager

        public bool IsMobileDeviceSupportingStreaming()
        {
            return BLEProfileProxyHelper.IsOsSupportedHearingAids(_context);
        }

        /// <summary>
        /// The answer comes from persisted per-side values for the current configuration, not from
        /// a live query.
        /// </summary>
        public bool IsHearingSystemSupportingStreaming()
        {
            var hearingSystemConfiguration = _hearingModel.CurrentHearingSystem.GetHearingSystemConfiguration();
            return _persistenceManager.IsHearingSystemSupportingStreaming(hearingSystemConfiguration);
        }

        public bool IsHearingAidsBondedAsAsha()
        {
            // Returns the flag last stored by ComparePairedHisWithBondedHis rather than doing a
            // fresh Bluetooth lookup.
            return _persistenceManager.GetHearingAidsBondedAsAsha();
        }

        #endregion
    }
}
