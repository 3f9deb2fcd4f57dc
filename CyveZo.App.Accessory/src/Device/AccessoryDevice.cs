/*
 * Drives a Bluetooth LE accessory by connecting through the BLE layer, finding its characteristics
 * by UUID, and sending commands made of a hex opcode plus parameter bytes to the control point
 * characteristic. Each reply is read from the status characteristic after a notification arrives.
 * Every device command runs through the same chain: BasicDeviceOperation, then
 * InteractWithDeviceWithRetry, then InteractWithDevice under a lock shared by all instances, then
 * Write (connect if needed, write, wait for the reply, maybe disconnect), and finally
 * GetWriteResponse, which splits the status byte from the payload. An auto-disconnect flag decides
 * whether each command drops the link afterwards. Public Connect turns the flag off, and
 * Disconnect or a link drop turns it back on. Changes to the cached name, configuration bytes and
 * advertisement are pushed to the owning manager, and firmware updates are handed to a separate
 * updater whose events are timed and relayed.
 */
#region Usings
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyveZo.App.Accessory.DataModels;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Accessory.FirmwareUpdate;
using CyveZo.App.Accessory.Managers;
using CyveZo.App.Accessory.Scanning;
using BLE;
using Common;
using Common.Comparers;
using Common.Extensions;
using Common.Logging;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;
using CyveZo.XPlatform.Transform.Parsers;
#endregion

namespace CyveZo.App.Accessory.Device
{
    /// <summary>
    /// Base class for one accessory. Subclasses supply HasBattery, and everything else here is
    /// shared. Each object can be built from cached JSON (no live BLE device) or from a scan result
    /// (with a live BLE device).
    /// </summary>
    public abstract class AccessoryDevice : IAccessoryDevice, IDisposable
    {
        #region Fields
        protected static readonly ILogger Logger = LogProvider.LogManager.GetLogger<AccessoryDevice>();
        /// <summary>
        /// Connect uses this value in milliseconds when its timeout argument is null.
        /// ConnectWithoutChangingAutoDisconnect also uses it as its default, and Write and
        /// StartFirmwareUpdate rely on that default.
        /// </summary>
        private const int DefaultConnectTimeout = 5000;

        /// <summary>
        /// Random per object and used only to tag log lines, so that two objects for the same
        /// accessory UUID can be told apart in the log.
        /// </summary>
        private readonly Guid _instanceId = Guid.NewGuid();

        /// <summary>
        /// Auto-reset signal set by every status notification and consumed by WaitForResponse.
        /// Write clears it before each command, so a notification left from earlier is not taken
        /// as the reply.
        /// </summary>
        private readonly AutoResetEvent _responseSignal = new AutoResetEvent(false);
        /// <summary>
        /// Created by StartFirmwareUpdate and read by the progress handler, the completion handler
        /// and StopFirmwareUpdate. Those members therefore need a prior start.
        /// </summary>
        private Stopwatch _firmwareUpdateStopwatch;

        /// <summary>
        /// Backing field for BleDevice. Only the scan-result constructor and Dispose write it, so
        /// after JSON construction it stays null and the BleDevice getter falls back to the BLE
        /// manager.
        /// </summary>
        private IBLEDevice _bleDevice;
        /// <summary>
        /// Receives UpdateDevice(this) whenever the name, configuration bytes, bonding list
        /// (through its setter) or the advertised firmware version or name change.
        /// </summary>
        private readonly IAccessoryManager _owner;
        private readonly IBLEManager _bleManager;
        private bool _isDisposed;
        private string _name;
        /// <summary>
        /// Raw bonded-device records. In each record the first 6 bytes are the key and any
        /// remaining bytes decode to a name (see GetBondedDeviceFromByteArray).
        /// </summary>
        private List<byte[]> _bondingListCache = new List<byte[]>();
        /// <summary>
        /// Raw configuration bytes as last returned by the GetConfiguration command. SettingsCache
        /// and Name parse them again on every read.
        /// </summary>
        private byte[] _configurationCache;
        /// <summary>
        /// Replaced on every connect attempt with a source that cancels itself after the timeout.
        /// Disconnect cancels the current one, so a connect still polling in ConnectToDevice stops.
        /// </summary>
        private CancellationTokenSource _cancelConnectTokenSource;
        /// <summary>
        /// Per-instance lock taken only by TryCreateBond, so two bonding attempts on the same
        /// object run one after the other.
        /// </summary>
        private AsyncLock _notificationAsyncLock = new AsyncLock();
        /// <summary>
        /// Static, so it is shared by every AccessoryDevice. Only one command and reply exchange
        /// runs at a time in the whole process, and no other command can reset the response signal
        /// or overwrite the status data mid-exchange.
        /// </summary>
        private static readonly Nito.AsyncEx.AsyncLock _interactWithDeviceLock = new Nito.AsyncEx.AsyncLock();

        #endregion

        public abstract bool? HasBattery { get; }
        
        #region Events and handlers

        /// <summary>
        /// Relays every state change of the BLE device. It fires only while
        /// BleDevice_OnDeviceStateChanged is subscribed, which Attach (full discovery) does and
        /// Detach undoes.
        /// </summary>
        public event EventHandler<BLEDeviceState> OnDeviceStateChanged;
        /// <summary>
        /// Raised at the end of FirmwareUpdate_Completed. On success this comes after the 2 second
        /// delay and the restart command, not at the moment the updater reports completion.
        /// </summary>
        public event EventHandler<bool> FirmwareUpdateCompleted;
        /// <summary>
        /// Carries the updater's progress value unchanged. The log formats it with P0, so 0.5 shows
        /// as 50 %.
        /// </summary>
        public event EventHandler<float> FirmwareUpdateProgress;

        /// <summary>
        /// Set by Discover when a discovered service UUID matches, and cleared in Dispose.
        /// </summary>
        internal IBLEService GNacService { get; private set; }

        /// <summary>
        /// These internal events re-raise raw change notifications of the matching characteristics.
        /// They only fire while the private handlers are attached by Attach or
        /// AttachPairingReservationCharacteristic.
        /// </summary>
        internal event CharacteristicChanged OnControlPointCharacteristicChanged;
        internal event CharacteristicChanged OnStatusCharacteristicChanged;
        internal event CharacteristicChanged OnFwuStatusEPCharacteristicChanged;
        internal event CharacteristicChanged OnFwuCertCharacteristicChanged;
        internal event CharacteristicChanged OnFwuImageDataCharacteristicChanged;
        internal event CharacteristicChanged OnFwuPSMCharacteristicChanged;
        internal event CharacteristicChanged OnPairingReservationCharacteristicChanged;

        /// <summary>
        /// Filled in by Discover from whichever service contains a matching UUID, and left null
        /// when none matches. The command path writes to ControlPointCharacteristic and reads
        /// StatusCharacteristic, so commands need a full discovery.
        /// </summary>
        internal IBLECharacteristics ControlPointCharacteristic { get; private set; }
        internal IBLECharacteristics StatusCharacteristic { get; private set; }
        internal IBLECharacteristics FwuStatusEPCharacteristic { get; private set; }
        internal IBLECharacteristics FwuCertCharacteristic { get; private set; }
        internal IBLECharacteristics FwuImageDataCharacteristic { get; private set; }
        internal IBLECharacteristics FwuPSMCharacteristic { get; private set; }
        /// <summary>
        /// Set only by DiscoverStreamerService, which is the path used when connecting with
        /// onlyDiscoverUnEncryptedCharacteristics.
        /// </summary>
        internal IBLECharacteristics PairingReservationCharacteristic { get; private set; }

        /// <summary>
        /// First byte of the pairing reservation characteristic's current data. It is null when the
        /// characteristic is missing or its data is empty, because a null length makes the
        /// comparison with 0 false. RequestExclusiveAccess compares it with GrantedExclusiveAccess.
        /// </summary>
        private byte? ConnectionState => PairingReservationCharacteristic?.Data.Length > 0
            ? PairingReservationCharacteristic?.Data[0]
            : null;

        /// <summary>
        /// Wait after a successful firmware update before RestartDevice is sent.
        /// </summary>
        private static TimeSpan RestartDelay => TimeSpan.FromSeconds(2);
        /// <summary>
        /// Upper bound for one WaitForResponse. One attempt can take up to 5 s to connect plus this
        /// 5 s wait, and there are four attempts in InteractWithDeviceWithRetry. A command that
        /// never gets a reply can therefore block for roughly 40 s, plus write and lock time.
        /// </summary>
        private static TimeSpan ResponseSignalTimeout => TimeSpan.FromSeconds(5);

        #endregion

        #region Constructors
        /// <summary>
        /// Used when a cached device is deserialized. The managers come from Singleton, blocking on
        /// Result, and no BLE device is stored, so BleDevice creates one from UUID on demand
        /// whenever Bluetooth is on.
        /// </summary>
        [JsonConstructor]
        protected AccessoryDevice(
            string name,
            Guid uuid,
            byte[] configurationCache,
            AccessoryAdvertisementPackage advertisementPackage,
            List<byte[]> bondingListCache,
            bool isDemoDevice = false)
        {
            _owner = Singleton.Get<IAccessoryManager>().Result;
            _bleManager = Singleton.Get<IBLEManager>().Result;
            IsDemoDevice = isDemoDevice;

            UUID = uuid;
            AdvertisementPackage = advertisementPackage;

            _name = name;
            _configurationCache = configurationCache;
            // A null cached list becomes empty because the BondingListCache setter and
            // IsDeviceBonded call SequenceEqual and Any on it.
            _bondingListCache = bondingListCache ?? new List<byte[]>();

            Initialize();
        }

        /// <summary>
        /// Used for a device found by scanning. _bleManager stays unset here, so BleDevice only
        /// ever returns the given device. _name and _configurationCache start null, so Name falls
        /// back to the BLE name until GetSettings runs.
        /// </summary>
        protected AccessoryDevice(
            IAccessoryManager owner,
            IBLEDevice bleDevice,
            AccessoryAdvertisementPackage advertisementPackage,
            bool isDemoDevice = false)
        {
            _owner = owner;
            BleDevice = bleDevice;
            UUID = bleDevice.UUID;
            AdvertisementPackage = advertisementPackage;
            IsDemoDevice = isDemoDevice;

            Initialize();
        }

        private void Initialize()
        {
            // The updater gets a back-reference to this device. Its Completed and Progress events
            // are only subscribed in StartFirmwareUpdate.
            FirmwareUpdate = new AccessoryFirmwareUpdate(this);
        }

        #endregion

        #region BLE

        /// <summary>
        /// Returns false at once when there is no BLE device. Otherwise it starts the connect and
        /// polls the state every 100 ms until it is Connected or the token fires, then requests an
        /// MTU of 160 (the result is only logged). On cancellation, a non-connected state or any
        /// exception it calls public Disconnect, which also re-enables auto-disconnect. The result
        /// is the BLE state read at the end.
        /// </summary>
        private async Task<bool> ConnectToDevice(CancellationToken cancellation, int timeout = -1)
        {
            if (BleDevice == null)
            {
                Logger.Warn("[Instance {1}] ConnectToDevice: BleDevice is null for UUID {0}", UUID, _instanceId);
                return false;
            }

            Logger.Trace("[Instance {1}] ConnectToDevice: {0} Connecting", BleDevice.UUID, _instanceId);

            try
            {
                BleDevice.ReconnectOnDisconnect = false;
                
                await BleDevice.Connect(timeout, false, cancellation);
                
                while (!cancellation.IsCancellationRequested && BleDevice.State != BLEDeviceState.Connected)
                {
                    Logger.Trace("[Instance {1}] ConnectToDevice: {0} waiting for connect", BleDevice.UUID, _instanceId);
                    // When the token's timeout elapses, the delay throws a cancellation exception.
                    // The catch below turns that into a Disconnect and a false result.
                    await Task.Delay(100, cancellation);
                }

                Logger.Trace("[Instance {2}] ConnectToDevice: {0} {1}", BleDevice.UUID, BleDevice.State,_instanceId);

                if (!cancellation.IsCancellationRequested)
                {
                    var mtu = (int)await BleDevice.RequestMTU(160);
                    Logger.Trace("[Instance {1}] MTU result: {0}", mtu,_instanceId, _instanceId);
                }

                // Covers a token that fired right after the loop ended as well as a link that
                // dropped during the MTU request.
                if (cancellation.IsCancellationRequested || BleDevice.State != BLEDeviceState.Connected)
                {
                    await Disconnect();
                }
                else
                {
                    Logger.Trace("[Instance {1}] ConnectToDevice: {0} Connected", BleDevice.UUID, _instanceId);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[Instance {0}] Exception caught in ConnectToDevice",_instanceId);
                await Disconnect();
            }

            return BleDevice.State == BLEDeviceState.Connected;
        }

        /// <summary>
        /// Walks every service (null filter) and all of its characteristics, keeping the ones whose
        /// UUID matches a known constant. A later match overwrites an earlier one. An exception
        /// ends the walk with only a trace log, leaving whatever was found so far.
        /// </summary>
        private async Task Discover()
        {
            var start = DateTime.Now;

            try
            {
                var services = await BleDevice.DiscoverServices(null);
                foreach (var service in services)
                {
                    if (service.UUID == AccessoryConstants.GNAcService)
                    {
                        Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(GNacService), service.UUID, _instanceId);
                        GNacService = service;
                    }

                    // Characteristics of every service are checked, not only those of the service
                    // matched above.
                    var characteristics = await service.DiscoverCharacteristics(null);
                    foreach (var characteristic in characteristics)
                    {
                        if (characteristic.UUID == AccessoryConstants.ControlPointCharacteristic)
                        {
                            Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(ControlPointCharacteristic), characteristic.UUID, _instanceId);
                            ControlPointCharacteristic = characteristic;
                        }
                        else if (characteristic.UUID == AccessoryConstants.StatusCharacteristic)
                        {
                            Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(StatusCharacteristic), characteristic.UUID, _instanceId);
                            StatusCharacteristic = characteristic;
                        }
                        else if (characteristic.UUID == AccessoryConstants.FwuStatusEP)
                        {
                            Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(FwuStatusEPCharacteristic), characteristic.UUID, _instanceId);
                            FwuStatusEPCharacteristic = characteristic;
                        }
                        else if (characteristic.UUID == AccessoryConstants.FwuCert)
                        {
                            Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(FwuCertCharacteristic), characteristic.UUID, _instanceId);
                            FwuCertCharacteristic = characteristic;
                        }
                        else if (characteristic.UUID == AccessoryConstants.FwuImageData)
                        {
                            Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(FwuImageDataCharacteristic), characteristic.UUID, _instanceId);
                            FwuImageDataCharacteristic = characteristic;
                        }
                        else if (characteristic.UUID == AccessoryConstants.FwuPSM)
                        {
                            Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(FwuPSMCharacteristic), characteristic.UUID, _instanceId);
                            FwuPSMCharacteristic = characteristic;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Trace(ex, "[Instance {0}] Exception caught in Discover", _instanceId);
            }

            // Runs even after an exception, so whichever characteristics were found before the
            // failure still get their handlers.
            Attach();

            Logger.Debug("[Instance {1}] Discover took {0} ms", GetElapsed(start), _instanceId);
        }

        /// <summary>
        /// Characteristic handlers are subscribed without unsubscribing first. Each Detach must
        /// therefore pair with one Attach, or they fire more than once.
        /// </summary>
        private void Attach()
        {
            // Each block guards against null because discovery may not have found that
            // characteristic.
            if (ControlPointCharacteristic != null)
            {
                ControlPointCharacteristic.OnCharacteristicChanged += ControlPointCharacteristic_OnCharacteristicChanged;
            }

            if (StatusCharacteristic != null)
            {
                StatusCharacteristic.OnCharacteristicChanged += StatusCharacteristic_OnCharacteristicChanged;
            }

            if (FwuStatusEPCharacteristic != null)
            {
                FwuStatusEPCharacteristic.OnCharacteristicChanged += FwuStatusEPCharacteristic_OnCharacteristicChanged;
            }

            if (FwuCertCharacteristic != null)
            {
                FwuCertCharacteristic.OnCharacteristicChanged += FwuCertCharacteristic_OnCharacteristicChanged;
            }

            if (FwuImageDataCharacteristic != null)
            {
                FwuImageDataCharacteristic.OnCharacteristicChanged += FwuImageDataCharacteristic_OnCharacteristicChanged;
            }

            if (FwuPSMCharacteristic != null)
            {
                FwuPSMCharacteristic.OnCharacteristicChanged += FwuPSMCharacteristic_OnCharacteristicChanged;
            }

            if (BleDevice != null)
            {
                // The state handler is removed before being added, so repeated Attach calls keep
                // exactly one subscription for it, unlike the characteristic handlers above.
                BleDevice.OnDeviceStateChanged -= BleDevice_OnDeviceStateChanged;
                BleDevice.OnDeviceStateChanged += BleDevice_OnDeviceStateChanged;
            }
        }

        /// <summary>
        /// Subscribes the reservation handler once. Nothing awaits inside, so it completes
        /// synchronously. Detach removes this handler together with the others.
        /// </summary>
        private async Task AttachPairingReservationCharacteristic()
        {
            if (PairingReservationCharacteristic != null)
            {
                Logger.Trace("[Instance {2}] Attached {0} ({1})", nameof(PairingReservationCharacteristic), PairingReservationCharacteristic.UUID, _instanceId);
                PairingReservationCharacteristic.OnCharacteristicChanged += PairingReservationCharacteristicOnCharacteristicChanged;
            }
        }

        /// <summary>
        /// Removes every handler that Attach and AttachPairingReservationCharacteristic add.
        /// Characteristic references are kept, so a later Attach after rediscovery can reuse them.
        /// </summary>
        private void Detach()
        {
            if (ControlPointCharacteristic != null)
            {
                ControlPointCharacteristic.OnCharacteristicChanged -= ControlPointCharacteristic_OnCharacteristicChanged;
            }

            if (StatusCharacteristic != null)
            {
                StatusCharacteristic.OnCharacteristicChanged -= StatusCharacteristic_OnCharacteristicChanged;
            }

            if (FwuStatusEPCharacteristic != null)
            {
                FwuStatusEPCharacteristic.OnCharacteristicChanged -= FwuStatusEPCharacteristic_OnCharacteristicChanged;
            }

            if (FwuCertCharacteristic != null)
            {
                FwuCertCharacteristic.OnCharacteristicChanged -= FwuCertCharacteristic_OnCharacteristicChanged;
            } 
            
            if (FwuImageDataCharacteristic != null)
            {
                FwuImageDataCharacteristic.OnCharacteristicChanged -= FwuImageDataCharacteristic_OnCharacteristicChanged;
            }

            if (FwuPSMCharacteristic != null)
            {
                FwuPSMCharacteristic.OnCharacteristicChanged -= FwuPSMCharacteristic_OnCharacteristicChanged;
            }

            if (BleDevice != null)
            {
                BleDevice.OnDeviceStateChanged -= BleDevice_OnDeviceStateChanged;
            }

            if (PairingReservationCharacteristic != null)
            {
                PairingReservationCharacteristic.OnCharacteristicChanged -=
                    PairingReservationCharacteristicOnCharacteristicChanged;
            }
        }

        /// <summary>
        /// Forwards the new state to OnDeviceStateChanged subscribers first. A drop to Disconnected
        /// restores auto-disconnect, so an explicit Connect no longer keeps later commands
        /// connected once the link is lost.
        /// </summary>
        private void BleDevice_OnDeviceStateChanged(IBLEDevice device)
        {
            OnDeviceStateChanged?.Invoke(this, device.State);

            if (device.State == BLEDeviceState.Disconnected)
            {
                ResetAutoDisconnectToDefaultBehaviour();
                Logger.Trace("[Instance {0}] Signal status characteristics changed (device disconnected)",_instanceId);
            }
        }

        private void ControlPointCharacteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnControlPointCharacteristicChanged?.Invoke(characteristics);
        }

        /// <summary>
        /// Subscribers run before the signal is set, so they finish before WaitForResponse wakes.
        /// The log reads StatusCharacteristic.Data rather than the argument.
        /// </summary>
        private void StatusCharacteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnStatusCharacteristicChanged?.Invoke(characteristics);

            Logger.Trace("[Instance {1}] New value on status characteristics - {0}", StatusCharacteristic.Data.ToValueString(), _instanceId);

            // This Set is what releases WaitForResponse. Any status notification counts, not only
            // replies to the current command.
            _responseSignal.Set();
        }

        private void FwuStatusEPCharacteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnFwuStatusEPCharacteristicChanged?.Invoke(characteristics);
        }

        private void FwuCertCharacteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnFwuCertCharacteristicChanged?.Invoke(characteristics);
        }

        private void FwuImageDataCharacteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnFwuImageDataCharacteristicChanged?.Invoke(characteristics);
        }

        private void FwuPSMCharacteristic_OnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnFwuPSMCharacteristicChanged?.Invoke(characteristics);
        }

        private void PairingReservationCharacteristicOnCharacteristicChanged(IBLECharacteristics characteristics)
        {
            OnPairingReservationCharacteristicChanged?.Invoke(characteristics);
            Logger.Trace("[Instance {1}] New value on connection characteristics - {0}", PairingReservationCharacteristic.Data.ToValueString(), _instanceId);
        }
        #endregion

        /// <summary>
        /// Order of precedence: an explicit name set by SetDeviceName, GetSettings or the JSON
        /// constructor; then the device name parsed from ConfigurationCache when SettingsCache is
        /// not null; then the BLE device's name; and finally an empty string when no BLE device is
        /// available.
        /// </summary>
        public string Name
        {
            get
            {
                if (!string.IsNullOrEmpty(_name))
                    return _name;

                if (SettingsCache != null)
                    return SettingsCache.DeviceName;

                return BleDevice != null
                    ? BleDevice.Name
                    : string.Empty;
            }

            // Assigns and notifies the owner only when the value really changes, so repeated
            // GetSettings calls with the same name do not trigger UpdateDevice.
            private set
            {
                if (_name != value)
                {
                    _name = value;

                    _owner?.UpdateDevice(this);
                }
            }
        }

        public Guid UUID { get; private set; }

        public bool IsDemoDevice { get; private set; }

        /// <summary>
        /// Null when BleDevice is null, for example when Bluetooth is off for a cached device.
        /// </summary>
        [JsonIgnore]
        public BLEDeviceState? DeviceState => BleDevice?.State;

        [JsonIgnore]
        public AccessoryType AccessoryType => AdvertisementPackage?.AccessoryType ?? AccessoryType.Unknown;

        public AccessoryAdvertisementPackage AdvertisementPackage
        {
            get; private set;
        }

        /// <summary>
        /// Reads the BleDevice getter. For a cached device it becomes true whenever the BLE manager
        /// is on, because the getter then creates a device from UUID.
        /// </summary>
        [JsonIgnore]
        public bool IsKnown => BleDevice != null;

        /// <summary>
        /// Always replaces the stored package with the new one, but notifies the owner only when
        /// the advertised firmware version or local name differs. The current package must be
        /// non-null because its fields are read first.
        /// </summary>
        public void UpdateAdvertisementPackageData(AccessoryAdvertisementPackage newAdvertisementPackage)
        {
            var firmwareVersionChanged = newAdvertisementPackage.AccessoryFirmwareVersion != AdvertisementPackage.AccessoryFirmwareVersion;
            if (firmwareVersionChanged)
            {
                Logger.Trace("New firmware version detected in advertisement package: {0}", newAdvertisementPackage.AccessoryFirmwareVersion);
            }
            var nameChanged = newAdvertisementPackage.LocalName != AdvertisementPackage.LocalName;
            if (nameChanged)
            {
                Logger.Trace("New name detected in advertisement package: {0}", newAdvertisementPackage.LocalName);
            }
            AdvertisementPackage = newAdvertisementPackage;

            if (firmwareVersionChanged || nameChanged)
            {
                _owner.UpdateDevice(this);
            }
        }

        public byte[] ConfigurationCache
        {
            get => _configurationCache;
            // Identical bytes are ignored, so the owner is told only about real changes. No
            // notification happens when there is no owner.
            private set
            {
                if (_configurationCache != null && _configurationCache.SequenceEqual(value))
                    return;

                _configurationCache = value;

                if (_owner == null)
                    return;

                Logger.Trace("[Instance {0}] Update cached device (updated configuration)", _instanceId);
                _owner.UpdateDevice(this);
            }
        }

        /// <summary>
        /// Parsed again from the raw bytes on every access, not cached.
        /// </summary>
        [JsonIgnore]
        public AccessorySettings SettingsCache => AccessoryDeviceHelper.GetAccessorySettings(ConfigurationCache);

        public List<byte[]> BondingListCache
        {
            get => _bondingListCache;
            // In-place Add and RemoveAll calls in IsDeviceBonded go through the getter, not this
            // setter, so they change the list without notifying the owner.
            private set
            {
                if (_bondingListCache.SequenceEqual(value))
                    return;

                _bondingListCache = value;

                if (_owner == null)
                    return;

                Logger.Trace("[Instance {0}] Update cached device (updated bonding list)",_instanceId);
                _owner.UpdateDevice(this);
            }
        }

        /// <summary>
        /// Rebuilt from BondingListCache on every read.
        /// </summary>
        [JsonIgnore]
        public Dictionary<byte[], string> BondedDevicesCache => GetBondedDevicesFromByteArray(BondingListCache);

        /// <summary>
        /// Returns the stored device when there is one. Otherwise, if a BLE manager exists and
        /// reports On, it returns CreateDevice(UUID) without storing it, so that call repeats on
        /// each access. It returns null when Bluetooth is off or no manager was supplied.
        /// </summary>
        internal IBLEDevice BleDevice
        {
            get
            {
                if (_bleDevice != null)
                    return _bleDevice;

                var bleManager = _bleManager;

                if (bleManager == null || bleManager.State != BLEState.On)
                    return null;

                return _bleManager.CreateDevice(UUID);
            }
            private set => _bleDevice = value;
        }
        
        /// <summary>
        /// When true, Write and StopFirmwareUpdate disconnect after they finish. Public Connect
        /// sets it false so the link stays open across commands, and Disconnect or a Disconnected
        /// state sets it back to true.
        /// </summary>
        private bool AutoDisconnectIsEnabled { get; set; } = true;

        public TimeSpan FirmwareUpdateElapsedTime { get; private set; } = TimeSpan.Zero;

        #region BLE related commands

        /// <summary>
        /// Runs under the per-instance bonding lock. It connects with streamer-service-only
        /// discovery, which also turns auto-disconnect off. Without a reservation characteristic it
        /// makes up to five bond attempts 10 s apart. Otherwise it waits up to about 20 s for
        /// exclusive access and makes one attempt. It then reads the bond state and disconnects. A
        /// failed connect returns the current bond state without disconnecting.
        /// </summary>
        public async Task<BLEBondState> TryCreateBond(TimeSpan connectionTimeout)
        {
            Logger.Debug("[Instance {0}] Start {1}", _instanceId, nameof(TryCreateBond));
            BLEBondState resultedBondState;
            using (var releaser = await _notificationAsyncLock.LockAsync())
            {
                if (await Connect((int)connectionTimeout.TotalMilliseconds, true))
                {
                    if (PairingReservationCharacteristic == null)
                    {
                        Logger.Debug("Accessory does not support the pairing reservation characteristic. Trying to bond without retries");
                        // The returned state is ignored here. Both branches fall through to
                        // reading BondedState directly below.
                        await AttemptBondCreationWithoutExclusiveAccess();
                    }
                    else if(await RequestExclusiveAccess())
                    {
                        Logger.Debug("Accessory granted exclusive access. Continuing to bond");
                        await AttemptBondCreation();
                    }
                    else
                    {
                        Logger.Debug("Failed to receive exclusive access within the timeout period.");
                    }
                    resultedBondState = BleDevice.BondedState;
                    await Disconnect();
                }
                else
                {
                    resultedBondState = BleDevice.BondedState;
                    Logger.Debug("Failed to connect to accessory. Returning BondedState: {0}", BleDevice.BondedState);
                }
            }

            return resultedBondState;
        }

        /// <summary>
        /// Limits discovery to the streamer service and looks only for the pairing reservation
        /// characteristic. When that service is absent, FirstOrDefault yields null and awaiting the
        /// null task throws. The catch logs it and the characteristic stays null, which sends
        /// TryCreateBond into the retry-without-reservation path.
        /// </summary>
        private async Task DiscoverStreamerService()
        {
            var start = DateTime.Now;

            try
            {
                var services = await BleDevice.DiscoverServices(
                                                  new List<Guid>
                                                  {
                                                      AccessoryConstants.StreamerService
                                                  });

                foreach (var characteristic in await services
                                                   .FirstOrDefault(x => x.UUID == AccessoryConstants.StreamerService)
                                                   ?.DiscoverCharacteristics(null))
                {
                    if (characteristic.UUID == AccessoryConstants.PairingReservationCharacteristic)
                    {
                        Logger.Trace("[Instance {2}] Discovered {0} ({1})", nameof(PairingReservationCharacteristic), characteristic.UUID,_instanceId);
                        PairingReservationCharacteristic = characteristic;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Trace(exception, "[Instance {0}] Exception caught in {1}", _instanceId, nameof(DiscoverStreamerService));
            }

            Logger.Debug("[Instance {1}] DiscoverConnectionService took {0} ms", GetElapsed(start), _instanceId);
        }

        /// <summary>
        /// Returns true at once if the reservation byte already shows GrantedExclusiveAccess.
        /// Otherwise it writes the reservation request, waits 200 ms, then rechecks every 2 s while
        /// a 20000 ms budget lasts. The budget drops 20000, 18000, …, 0, so there are at most ten 2
        /// s waits, about 20.2 s in total.
        /// </summary>
        private async Task<bool> RequestExclusiveAccess()
        {
            var timeOutDurationMs = 20000;
            Logger.Trace("{0}: Requesting Notification. Current NotificationByte = {1}", nameof(RequestExclusiveAccess), ConnectionState);
            if (ConnectionState == (byte)AccessoryConstants.PairingReservationState.GrantedExclusiveAccess)
            {
                Logger.Info("{0}: Notification already received. Retrying bonding. Current NotificationByte = {1}", nameof(RequestExclusiveAccess), ConnectionState);
                return true;
            }
            
            // A failed reservation write returns false immediately, without polling.
            if (!await RequestReservationOfAccessory())
            {
                Logger.Error("{0}: Failed to request reservation of accessory. Current NotificationByte = {1}", nameof(RequestExclusiveAccess), ConnectionState);
                return false;
            }
            await Task.Delay(200);

            while (ConnectionState != (byte)AccessoryConstants.PairingReservationState.GrantedExclusiveAccess && timeOutDurationMs > 0)
            {
                Logger.Trace("{0}: Exclusive access not granted. Current NotificationByte = {1}", nameof(RequestExclusiveAccess), ConnectionState);
                timeOutDurationMs -= 2000;
                Logger.Trace("{0}: Retrying. Time left before timing out {1}", nameof(RequestExclusiveAccess), timeOutDurationMs);
                await Task.Delay(2000);
            }

            // Checked again after the loop, so a grant that arrives during the last 2 s wait still
            // counts as success.
            if (ConnectionState != (byte) AccessoryConstants.PairingReservationState.GrantedExclusiveAccess)
            {
                Logger.Error("{0}: Exclusive access not granted, timed out. Current NotificationByte = {1}", nameof(RequestExclusiveAccess), ConnectionState);
                return false;
            }
            
            Logger.Info("{0}: Exclusive access granted. Current NotificationByte = {1}", nameof(RequestExclusiveAccess), ConnectionState);
            return true;
        }

        /// <summary>
        /// A single bond attempt. An exception, for example when the device has already
        /// disconnected, returns the current BondedState instead of propagating.
        /// </summary>
        private async Task<BLEBondState> AttemptBondCreation() 
        {
            try 
            {
                // Handle instances where device already disconnects.
                return await CreateBond(); 
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "[Instance {0}] Exception caught in {1}", _instanceId, nameof(TryCreateBond));
                return BleDevice.BondedState;
            }
        }
        
        /// <summary>
        /// Does nothing if already bonded. Otherwise it calls CreateBond up to five times and
        /// checks the bond state after each one. The 10 s wait also follows the fifth failure, so a
        /// device that never bonds costs about 50 s of waiting before the final error log.
        /// </summary>
        private async Task<BLEBondState> AttemptBondCreationWithoutExclusiveAccess()
        {
            var pairingAttempts = 0;
            var maxPairingAttempts = 5;
            var timeoutBetweenPairingAttempts = TimeSpan.FromSeconds(10);

            while (BleDevice.BondedState != BLEBondState.Bonded && pairingAttempts < maxPairingAttempts)
            {
                try
                {
                    await CreateBond();
                }
                catch (Exception exception)
                {
                    Logger.Error(exception, "[Instance {0}] Exception caught in {1}", _instanceId, nameof(CreateBond));
                }
            
                pairingAttempts++;
                if (BleDevice.BondedState == BLEBondState.Bonded)
                {
                    Logger.Info("Bonding succeeded after {0} attempts", pairingAttempts);
                    return BleDevice.BondedState;
                }
                Logger.Warn("Bonding failed: {0} out of {1} attempts. Waiting {2} seconds until retrying. Bonding State: {3}", pairingAttempts,
                             maxPairingAttempts, timeoutBetweenPairingAttempts, BleDevice.BondedState);
            
                await Task.Delay(timeoutBetweenPairingAttempts);
            }

            Logger.Error("Bonding failed after {0} attempts. Bonding State: {1}", pairingAttempts, BleDevice.BondedState);
            return BleDevice.BondedState;
        }
        
        /// <summary>
        /// Public pass-through with no connect, retry or lock. The caller must ensure a BLE device
        /// exists and is connected.
        /// </summary>
        public async Task<BLEBondState> CreateBond() => await BleDevice.CreateBond();

        /// <summary>
        /// Unknown when no BLE device is available.
        /// </summary>
        public BLEBondState BondState => BleDevice?.BondedState ?? BLEBondState.Unknown;
        
        /// <summary>
        /// Connects with the default 5 s timeout if needed, without touching the auto-disconnect
        /// flag. It then resets the response signal, writes the command and, unless told not to,
        /// waits for a status notification. After a successful connect, every exit goes through
        /// AutoDisconnect. True only means the write happened and a reply arrived; whether the
        /// device accepted the command is decided later from the status byte.
        /// </summary>
        private async Task<bool> Write(string operationCode,
                                 string originalCallerName = "",
                                 bool waitForStatusData = true,
                                 params object[] parameters)
        {
            Logger.Debug("[Instance {8}] Start {0} ({1}) [{2}: {3}, {4}: {5}, {6}: {7}]", nameof(Write),
                         originalCallerName, nameof(operationCode), operationCode, nameof(waitForStatusData),
                         waitForStatusData,
                         nameof(parameters), GetParametersForLog(parameters), _instanceId);

            // A failed connect returns before the signal reset and before AutoDisconnect.
            if (!await ConnectWithoutChangingAutoDisconnect())
            {
                return false;
            }

            _responseSignal.Reset();
            if (!await WriteToControlPointCharacteristic(operationCode, originalCallerName, parameters))
            {
                await AutoDisconnect();
                Logger.Error("[Instance {2}] {0} ({1}) failed: unsuccessful write to control point characteristic", nameof(Write), originalCallerName, _instanceId);
                return false;
            }

            if (!waitForStatusData)
            {
                await AutoDisconnect();
                Logger.Debug("[Instance {2}] {0} ({1}) succeeded", nameof(Write), originalCallerName, _instanceId);
                return true;
            }

            if (!await WaitForResponse(originalCallerName))
            {
                await AutoDisconnect();
                Logger.Error("[Instance {2}] {0} ({1}) failed: unsuccessful wait for data on status characteristic", nameof(Write), originalCallerName,_instanceId);
                return false;
            }

            // This disconnect can happen before GetWriteResponse reads StatusCharacteristic.Data.
            // The reply is taken from the characteristic object's last data, not from a live read.
            await AutoDisconnect();
            Logger.Debug("[Instance {2}] {0} ({1}) succeeded", nameof(Write), originalCallerName, _instanceId);
            return true;
        }

        /// <summary>
        /// Builds the value as the bytes from HexStringToByteArray of the opcode followed by the
        /// concatenated parameter bytes. When no parameters are given, it sends the opcode bytes
        /// alone. An exception from the write, including a missing characteristic, and any status
        /// other than Success both return false.
        /// </summary>
        private async Task<bool> WriteToControlPointCharacteristic(string operationCode, string originalCallerName, params object[] parameters)
        {
            Logger.Debug("[Instance {6}] Start {0} ({1}) [{2}: {3}, {4}: {5}]", nameof(WriteToControlPointCharacteristic), originalCallerName, nameof(operationCode), operationCode, nameof(parameters), GetParametersForLog(parameters), _instanceId);

            var operationCodeAsBytes = operationCode.HexStringToByteArray();
            var parametersAsBytes = CombineParametersToBytes(parameters);
            var writeValue = parametersAsBytes == null
                             ? operationCodeAsBytes
                             : operationCodeAsBytes
                                 .Concat(parametersAsBytes)
                                 .ToArray();

            BLEStatusCode writeAttemptStatusCode;
            try
            {
                writeAttemptStatusCode = await ControlPointCharacteristic.Write(writeValue, true);
                Logger.Trace("[Instance {2}] {0}: Result on write attempt: {1}", nameof(WriteToControlPointCharacteristic), writeAttemptStatusCode, _instanceId);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "[Instance {2}] {0} ({1}) failed: Exception on write attempt", nameof(WriteToControlPointCharacteristic), originalCallerName, _instanceId);
                return false;
            }

            if (writeAttemptStatusCode == BLEStatusCode.Success)
            {
                Logger.Debug("[Instance {2}] {0} ({1}) succeeded", nameof(WriteToControlPointCharacteristic), originalCallerName, _instanceId);
                return true;
            }

            Logger.Error("[Instance {3}] {0} ({1}) failed: status code {2}", nameof(WriteToControlPointCharacteristic), originalCallerName, writeAttemptStatusCode, _instanceId);
            return false;
        }

        /// <summary>
        /// Blocks a thread-pool thread rather than the caller on the auto-reset event, for at most
        /// 5 s. A successful wait consumes the signal, so the next command needs a new
        /// notification.
        /// </summary>
        private async Task<bool> WaitForResponse(string originalCallerName = "")
        {
            return await Task.Run(() =>
            {
                Logger.Debug("[Instance {3}] Start {0} ({1}): Wait and block for status data with timeout of {2} ms", nameof(WaitForResponse), originalCallerName, ResponseSignalTimeout.TotalMilliseconds, _instanceId);
                var start = DateTime.Now;
                if (_responseSignal.WaitOne(ResponseSignalTimeout))
                {
                    Logger.Trace("[Instance {3}] {0} ({1}) succeeded: Status data received after {2} ms", nameof(WaitForResponse), originalCallerName, GetElapsed(start), _instanceId);
                    return true;
                }

                Logger.Error("[Instance {3}] {0} ({1}) failed: No status data received after {2} ms", nameof(WaitForResponse), originalCallerName, GetElapsed(start),_instanceId);
                return false;
            });
        }

        /// <summary>
        /// The first byte is read as a signed value. For example, 0xFE becomes -2
        /// (IllegalParameter) and 0x00 becomes OperationSuccessful. A 1-byte reply gives a null
        /// payload, and otherwise the payload is a copy of the remaining bytes. So {0x00, 0x01}
        /// yields (OperationSuccessful, {0x01}), which GetAutomaticStreaming reads as enabled. The
        /// reply must hold at least one byte.
        /// </summary>
        private (AccessoryStatusResult status, byte[] data) HandleWriteResponse(
            byte[] responseData,
            string originalCallerName)
        {
            Logger.Debug("[Instance {4}] Start {0} ({1}) [{2}: {3}]", nameof(HandleWriteResponse), originalCallerName, nameof(responseData), responseData.ToValueString(), _instanceId);

            // First byte is an "operation status".
            var operationStatus = (AccessoryStatusResult)(sbyte)responseData[0];

            if (responseData.Length == 1)
            {
                Logger.Debug("[Instance {3}] {0} ({1}) completed: Status result {2} with no additional data", nameof(HandleWriteResponse), originalCallerName, operationStatus,_instanceId);
                return (operationStatus, null);
            }

            var retrievedGattPayload = new byte[responseData.Length - 1];
            Buffer.BlockCopy(responseData, 1, retrievedGattPayload, 0, responseData.Length - 1);

            Logger.Debug("[Instance {4}] {0} ({1}) completed: Status result {2} with data {3}", nameof(HandleWriteResponse), originalCallerName, operationStatus, retrievedGattPayload.ToValueString(), _instanceId);

            return (operationStatus, retrievedGattPayload);
        }

        /// <summary>
        /// String parameters, such as the device name or broadcast code, are logged as *** and all
        /// others through ToValueString.
        /// </summary>
        private static string GetParametersForLog(object[] parameters)
        {
            var values = parameters.Select(p => p is string ? "***" : p.ToValueString());
            return string.Join(", ", values);
        }

        /// <summary>
        /// Returns null for no parameters so the caller sends the opcode alone. Otherwise it
        /// concatenates each parameter's ToBytes in argument order; SetVolume, for example, sends
        /// the ear byte first and then the level.
        /// </summary>
        private byte[] CombineParametersToBytes(params object[] parameters)
        {
            if (parameters == null || parameters.Length == 0)
                return null;

            var parametersAsBytes = parameters[0].ToBytes();

            for (int i = 1; i < parameters.Length; i++)
            {
                var parameterAsBytes = parameters[i].ToBytes();
                var combinedParameters = new byte[parametersAsBytes.Length + parameterAsBytes.Length];
                Buffer.BlockCopy(parametersAsBytes, 0, combinedParameters, 0, parametersAsBytes.Length);
                Buffer.BlockCopy(parameterAsBytes, 0, combinedParameters, parametersAsBytes.Length, parameterAsBytes.Length);
                parametersAsBytes = combinedParameters;
            }

            return parametersAsBytes;
        }

        #region Device control point operations

        /// <summary>
        /// Writes a fixed six-byte payload straight to the pairing reservation characteristic,
        /// bypassing the control point, the shared lock and the reply wait. Success means only that
        /// the write status was Success. The characteristic must already be discovered.
        /// </summary>
        public async Task<bool> RequestReservationOfAccessory()
        {
            byte[] gattPayload = new byte[]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
            var writeResult = await PairingReservationCharacteristic.Write(gattPayload);
            return writeResult == BLEStatusCode.Success;
        }        

        /// <summary>
        /// Truncates the name to the configured byte limit, sends it, then asks the device to
        /// persist its configuration. The local Name, and with it the owner notification, changes
        /// only after both steps succeed. On failure it returns the failing step's pair, which
        /// BasicDeviceOperation makes (false, false) whether there was no reply or the device
        /// rejected the command.
        /// </summary>
        public async Task<(bool operationCompleted, bool operationSuccessful)> SetDeviceName(string deviceName)
        {
            var truncatedDeviceName = deviceName.TruncateToByteSize(AccessorySettingsConfiguration.DeviceNameMaxByteLength);
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.SetDeviceName, nameof(SetDeviceName), truncatedDeviceName);

            if (!operationCompleted || !operationSuccessful)
            {
                return (operationCompleted, operationSuccessful);
            }

            var (persisted, persistenceOperationSuccessful) = await PersistCurrentConfiguration();

            if (!persisted || !persistenceOperationSuccessful)
            {
                return (persisted, persistenceOperationSuccessful);
            }

            Name = truncatedDeviceName;
            return (true, true);
        }

        public async Task<(bool operationCompleted, bool automaticStreamingEnabled)> GetAutomaticStreaming()
        {
            var (operationCompleted, operationSuccessful, gattPayload) =
                await BasicDeviceOperation(ControlPointOperationCode.GetAutomaticStreaming, nameof(GetAutomaticStreaming));

            if (!operationCompleted || !operationSuccessful)
            {
                Logger.Warn("[Instance {1}] {0} failed: unable to get automatic streaming", nameof(GetAutomaticStreaming), _instanceId);
                return (operationCompleted, false);
            }

            // Only a first payload byte of exactly 1 counts as enabled; any other value reads as
            // disabled.
            var automaticStreamingEnabled = gattPayload[0] == 1;

            Logger.Debug("[Instance {2}] {0} succeeded: automatic streaming is enabled {1}", nameof(GetAutomaticStreaming), automaticStreamingEnabled, _instanceId);
            return (true, automaticStreamingEnabled);
        }
        
        /// <summary>
        /// Accepts codes whose UTF-8 byte count lies within the configured min and max. Shorter
        /// codes are padded with NUL characters until the string length reaches the max; for
        /// example, a 4-character ASCII code gets max minus 4 NULs. After sending and persisting,
        /// it refreshes the settings. The result pairs GetSettings completion with persistence
        /// success.
        /// </summary>
        public async Task<(bool operationCompleted, bool operationSuccessful)> SetBroadcastCode(string broadcastCode)
        {
            var broadCastCodeByteLength = Encoding.UTF8.GetByteCount(broadcastCode);

            if (broadCastCodeByteLength < AccessorySettingsConfiguration.BroadcastCodeMinByteLength)
            {
                Logger.Error("[Instance {2}] {0} failed: broadcast code is too short ({1} bytes)", nameof(SetBroadcastCode), Encoding.UTF8.GetByteCount(broadcastCode),_instanceId);
                return (false, false);
            }

            if (broadCastCodeByteLength > AccessorySettingsConfiguration.BroadcastCodeMaxByteLength)
            {
                Logger.Error("[Instance {2}] {0} failed: broadcast code is too long ({1} bytes)", nameof(SetBroadcastCode), Encoding.UTF8.GetByteCount(broadcastCode), _instanceId);
                return (false, false);
            }
            
            var paddedBroadcastCode = broadCastCodeByteLength == AccessorySettingsConfiguration.BroadcastCodeMaxByteLength
                                          ? broadcastCode
                                          : broadcastCode.PadRight(
                                              AccessorySettingsConfiguration.BroadcastCodeMaxByteLength,
                                              '\0');

            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(
                                                                   ControlPointOperationCode.SetBroadcastCode,
                                                                   nameof(SetBroadcastCode),
                                                                   paddedBroadcastCode);

            if (!operationCompleted || !operationSuccessful)
            {
                return (operationCompleted, operationSuccessful);
            }

            var (persisted, persistenceOperationSuccessful) = await PersistCurrentConfiguration();

            if (!persisted || !persistenceOperationSuccessful)
            {
                return (persisted, persistenceOperationSuccessful);
            }

            var (getSettingsOperationCompleted, _) = await GetSettings();

            return (getSettingsOperationCompleted, persistenceOperationSuccessful);
        }

        public async Task<(bool operationCompleted, bool operationSuccessful)> SetStereoEnabled(bool enabled)
        {
            // The bool is sent as whatever bytes ToBytes produces for it after the opcode.
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.StreamMode, nameof(SetStereoEnabled), enabled);
            return (operationCompleted, operationSuccessful);
        }

        public async Task<(bool operationCompleted, bool operationSuccessful)> SetEncryptionEnabled(bool enabled)
        {
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.EncryptionEnabled, nameof(SetEncryptionEnabled), enabled);
            return (operationCompleted, operationSuccessful);
        }

        /// <summary>
        /// Clamps to the configured range, rounds to the configured step, then narrows to sbyte.
        /// Convert.ToSByte throws OverflowException outside -128..127, so the configured range must
        /// fit that type. The ear byte 0 precedes the level in the payload.
        /// </summary>
        public async Task<(bool operationCompleted, bool operationSuccessful)> SetVolume(int volume)
        {
            var validatedVolume = volume.Clamp(AccessorySettingsConfiguration.VolumeMinValue,
                                               AccessorySettingsConfiguration.VolumeMaxValue);

            var roundedVolume = validatedVolume.RoundToMultipleOf(AccessorySettingsConfiguration.VolumeIncrement);

            byte ear = 0;
            var volumeLevel = Convert.ToSByte(roundedVolume);

            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.Volume, nameof(SetVolume), ear, volumeLevel);
            return (operationCompleted, operationSuccessful);
        }

        /// <summary>
        /// Same clamp-then-round steps as SetVolume, sent as a UInt16. Convert.ToUInt16 throws
        /// outside 0..65535, so the configured delay range must stay within it.
        /// </summary>
        public async Task<(bool operationCompleted, bool operationSuccessful)> SetSoundDelay(int soundDelay)
        {
            var validatedSoundDelay = soundDelay.Clamp(AccessorySettingsConfiguration.DelayMinValue,
                                                       AccessorySettingsConfiguration.DelayMaxValue);

            var roundedSoundDelay = validatedSoundDelay.RoundToMultipleOf(AccessorySettingsConfiguration.DelayIncrement);

            var soundDelayUInt = Convert.ToUInt16(roundedSoundDelay);

            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.AudioDelay, nameof(SetSoundDelay), soundDelayUInt);
            return (operationCompleted, operationSuccessful);
        }

        /// <summary>
        /// Requests the configuration for ear 0. It stores the raw bytes in ConfigurationCache,
        /// which notifies the owner only if they changed, then parses them and adopts the device's
        /// name locally.
        /// </summary>
        public async Task<(bool operationCompleted, AccessorySettings)> GetSettings()
        {
            byte ear = 0;
            var (operationCompleted, operationSuccessful, configurationBytes) = await BasicDeviceOperation(
                                                                                   ControlPointOperationCode.GetConfiguration,
                                                                                   nameof(GetSettings),
                                                                                   ear);

            if (!operationCompleted || !operationSuccessful)
            {
                return (operationCompleted, null);
            }

            ConfigurationCache = configurationBytes;
            var accessorySettings = AccessoryDeviceHelper.GetAccessorySettings(configurationBytes);

            // Compares with the _name field, not the Name getter, so a name taken from a fallback
            // source is still replaced by the one the device reports.
            if (accessorySettings.DeviceName != _name)
            {
                Name = accessorySettings.DeviceName;
            }
            
            Logger.Debug("[Instance {1}] {0} succeeded: cached retrieved and cached", nameof(GetSettings), _instanceId);
            return (true, accessorySettings);
        }

        public async Task<(bool operationCompleted, bool operationSuccessful)> RemoveBonds()
        {
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.DeleteBonding, nameof(RemoveBonds));
            return (operationCompleted, operationSuccessful);
        }

        /// <summary>
        /// Also sent by FirmwareUpdate_Completed after a successful update. It waits for a status
        /// reply like any other command.
        /// </summary>
        public async Task<(bool operationCompleted, bool operationSuccessful)> RestartDevice()
        {
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.RestartDevice, nameof(RestartDevice));
            return (operationCompleted, operationSuccessful);
        }

        private async Task<(bool operationCompleted, bool operationSuccessful)> PersistCurrentConfiguration()
        {
            // A value of 1 is sent as the only parameter of the persist command.
            byte forceStore = 1;
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.PersistConfiguration, nameof(PersistCurrentConfiguration), forceStore);
            return (operationCompleted, operationSuccessful);
        }

        /// <summary>
        /// Treats the payload as a zero-terminated string and parses it as a version. An unparsable
        /// string gives (true, null), which differs from a failed command's (false, null).
        /// </summary>
        public async Task<(bool operationCompleted, Version firmwareVersion)> GetFirmwareVersion()
        {
            var (operationCompleted, operationSuccessful, gattPayload) = await BasicDeviceOperation(
                                                                             ControlPointOperationCode.ShowFirmwareVersion,
                                                                             nameof(GetFirmwareVersion));
            if (!operationCompleted || !operationSuccessful)
            {
                return (operationCompleted, null);
            }

            var firmwareVersion = DeviceFirmwareVersionParser.TryParseFirmwareVersionString(gattPayload.ZeroTerminatedStringToString(), out var version)
                                      ? version
                                      : null;

            Logger.Debug("[Instance {2}] {0} succeeded: firmware version is {1}", nameof(GetFirmwareVersion), firmwareVersion, _instanceId);
            return (true, firmwareVersion);
        }

        /// <summary>
        /// Calls the retrying layer directly so the raw status stays visible. OperationSuccessful
        /// means bonded and FailedOperation means not bonded, while UnknownCommand or
        /// IllegalParameter count as failure. It also syncs BondingListCache in place with the
        /// answer.
        /// </summary>
        public async Task<(bool operationCompleted, bool isBonded)> IsDeviceBonded(byte[] btAddress)
        {
            Logger.Debug("[Instance {3}] Start {0} [{1}: {2}]", nameof(IsDeviceBonded), nameof(btAddress), btAddress.ToValueString(), _instanceId);

            var (operationCompleted, status, _) = await InteractWithDeviceWithRetry(nameof(IsDeviceBonded), ControlPointOperationCode.IsDeviceBonded, btAddress);

            if (!operationCompleted)
            {
                Logger.Error("[Instance {1}] {0} failed: unsuccessful call", nameof(IsDeviceBonded), _instanceId);
                return (false, false);
            }

            if (status == AccessoryStatusResult.UnknownCommand || status == AccessoryStatusResult.IllegalParameter)
            {
                Logger.Error("[Instance {2}] {0} failed: {1}", nameof(IsDeviceBonded), status, _instanceId);
                return (false, false);
            }

            // Addresses are compared by content, so an address already present is not added twice.
            var actualIsBonded = BondingListCache.Any(b => b.SequenceEqual(btAddress));

            if (status == AccessoryStatusResult.OperationSuccessful && !actualIsBonded)
            {
                Logger.Trace("[Instance {3}] {0}: {1} added to {2}", nameof(IsDeviceBonded), btAddress.ToValueString(), nameof(BondingListCache), _instanceId);
                BondingListCache.Add(btAddress);
            }

            if (status == AccessoryStatusResult.FailedOperation && actualIsBonded)
            {
                Logger.Trace("[Instance {3}] {0}: {1} removed from {2}", nameof(IsDeviceBonded), btAddress.ToValueString(), nameof(BondingListCache), _instanceId);
                BondingListCache.RemoveAll(b => b.SequenceEqual(btAddress));
            }

            Logger.Debug("[Instance {3}] {0} succeeded: {1} is{2} bonded", nameof(IsDeviceBonded), btAddress.ToValueString(), status == AccessoryStatusResult.OperationSuccessful
                                                                                            ? "" : " not", _instanceId);
            return (true, status == AccessoryStatusResult.OperationSuccessful);
        }

        public async Task<(bool operationCompleted, bool operationSuccessful)> RequestLinkDisconnect()
        {
            var (operationCompleted, operationSuccessful, _) = await BasicDeviceOperation(ControlPointOperationCode.RequestDisconnect, nameof(RequestLinkDisconnect));
            return (operationCompleted, operationSuccessful);
        }

        /// <summary>
        /// Folds every outcome into a triple. Only a reply whose status is OperationSuccessful
        /// returns (true, true, payload). Both "no reply" and "device said no" return (false,
        /// false, null), so callers cannot tell them apart.
        /// </summary>
        private async Task<(bool operationCompleted, bool operationSuccessful, byte[] gattPayload)> BasicDeviceOperation(
            string operationCode,
            string callerName,
            params object[] parameters)
        {
            Logger.Debug("[Instance {1}] Start {0}", callerName, _instanceId);

            var (operationCompleted, status, gattPayload) = await InteractWithDeviceWithRetry(
                                                                callerName,
                                                                operationCode,
                                                                parameters);

            if (!operationCompleted)
            {
                Logger.Error("[Instance {1}] {0} failed: unsuccessful call", callerName, _instanceId);
                return (false, false, null);
            }

            if (status != AccessoryStatusResult.OperationSuccessful)
            {
                Logger.Error("[Instance {2}] {0} failed: {1}", callerName, status, _instanceId);
                return (false, false, null);
            }

            Logger.Debug("[Instance {1}] {0} succeeded", callerName, _instanceId);
            return (true, true, gattPayload);
        }

        /// <summary>
        /// One attempt plus up to three retries, four in total. Retries happen only when no reply
        /// was obtained, never for a negative status. Each attempt takes the shared lock again, so
        /// other commands can run in between.
        /// </summary>
        private async Task<(bool operationCompleted, AccessoryStatusResult status, byte[] gattPayload)> InteractWithDeviceWithRetry(string originalCallerName, string operationCode, params object[] parameters)
        {
            var (operationCompleted, status, gattPayload) = await InteractWithDevice(
                                                                originalCallerName,
                                                                operationCode,
                                                                parameters);
            var retryCount = 0;
            while (!operationCompleted && retryCount < 3)
            {
                retryCount++;
                Logger.Error("[Instance {1}] {0} failed: retry #{2} of {3}", originalCallerName, _instanceId, retryCount, 3);
                (operationCompleted, status, gattPayload) = await InteractWithDevice(
                                                                originalCallerName,
                                                                operationCode,
                                                                parameters);
            }

            return (operationCompleted, status, gattPayload);
        }

        private async Task<(bool operationCompleted, AccessoryStatusResult status, byte[] gattPayload)>
            InteractWithDevice(
                string originalCallerName,
                string operationCode,
                params object[] parameters)
        {
            Logger.Debug("[Instance {6}] Start {0} ({1}) [{2}: {3}, {4}: {5}]", nameof(InteractWithDevice),
                         originalCallerName,
                         nameof(operationCode),
                         operationCode,
                         nameof(parameters), GetParametersForLog(parameters), _instanceId);

            // The lock covers the write, the reply wait and the reading of the status data, so
            // another command cannot replace the reply before it is read.
            using (await _interactWithDeviceLock.LockAsync())
            {
                // Send write command.
                if (await Write(operationCode, originalCallerName, parameters: parameters))
                {
                    var (status, gattPayload) = GetWriteResponse(originalCallerName);

                    Logger.Debug("[Instance {2}] {0} ({1}) succeeded", nameof(InteractWithDevice), originalCallerName,
                                 _instanceId);
                    return (true, status, gattPayload);
                }

                Logger.Error("[Instance {2}] {0} ({1}) failed: unsuccessful call", nameof(InteractWithDevice), originalCallerName, _instanceId);
                // NoStatusResult is produced here for a failed exchange, together with completed =
                // false.
                return (false, AccessoryStatusResult.NoStatusResult, null);
            }
        }

        /// <summary>
        /// Uses whatever data the status characteristic holds now. That is the value from the
        /// notification that released WaitForResponse, since no other command can run while the
        /// shared lock is held.
        /// </summary>
        private (AccessoryStatusResult status, byte[] gattPayload) GetWriteResponse(string originalCallerName)
        {
            Logger.Debug("[Instance {2}] Start {0} ({1})", nameof(GetWriteResponse), originalCallerName, _instanceId);

            var responseData = StatusCharacteristic.Data;
            var (operationStatus, retrievedGattPayload) = HandleWriteResponse(responseData, originalCallerName);

            Logger.Debug("[Instance {4}] {0} ({1}) succeeded: Status result {2} with data {3}", nameof(GetWriteResponse), originalCallerName, operationStatus, retrievedGattPayload.ToValueString(), _instanceId);

            return (operationStatus, retrievedGattPayload);
        }

        #endregion

        #region Bonded devices

        /// <summary>
        /// Uses ByteArrayComparer so keys match by content rather than by array reference. Records
        /// shorter than 6 bytes are skipped, and for duplicate addresses the first record's name
        /// wins.
        /// </summary>
        private Dictionary<byte[], string> GetBondedDevicesFromByteArray(List<byte[]> devices)
        {
            var result = new Dictionary<byte[], string>(new ByteArrayComparer());
            foreach (var device in devices)
            {
                var (uuidOfBondedDevice, nameOfBondedDevice) = GetBondedDeviceFromByteArray(device);
                if (uuidOfBondedDevice != null && !result.ContainsKey(uuidOfBondedDevice))
                {
                    Logger.Trace("[Instance {3}] Bonded device found in dictionary (size {0}) - {1} {2}", devices.Count, uuidOfBondedDevice.ToValueString(), nameOfBondedDevice, _instanceId);
                    result.Add(uuidOfBondedDevice, nameOfBondedDevice);
                }
            }

            return result;
        }

        /// <summary>
        /// Layout: bytes 0 to 5 form the key, and the rest is decoded as a string. For example, a
        /// 10-byte record gives a 6-byte key and a name from the last 4 bytes, while an exactly
        /// 6-byte record gives an empty name.
        /// </summary>
        private (byte[] dataUuid, string dataNames) GetBondedDeviceFromByteArray(byte[] device)
        {
            const int lengthOfUuid = 6;

            if (device.Length < 6)
            {
                return (null, null); // 6 should be the minimum length of this data package
            }

            var uuidBytes = new byte[lengthOfUuid];
            Buffer.BlockCopy(device, 0, uuidBytes, 0, lengthOfUuid);

            var namesBytes = device.Length > 6
                                 ? AccessoryDeviceHelper.GetValueFromByteArray<string>(device, lengthOfUuid, device.Length - lengthOfUuid)
                                 : "";

            return (uuidBytes, namesBytes);
        }
        #endregion

        #endregion

        #region Connection and Disconnection
        /// <summary>
        /// Connects and, on success, turns auto-disconnect off, so the link stays open across later
        /// commands until Disconnect is called or the link drops.
        /// </summary>
        public async Task<bool> Connect(int? timeout, bool onlyDiscoverUnEncryptedCharacteristics = false)
        {
            timeout ??= DefaultConnectTimeout;
            return await ConnectAndDisableAutoDisconnect(timeout.Value, onlyDiscoverUnEncryptedCharacteristics);
        }

        /// <summary>
        /// Restores auto-disconnect, removes all characteristic and state handlers, cancels any
        /// connect in progress, then asks the BLE device to disconnect. Returns true when the
        /// resulting state is Disconnected. BleDevice must be non-null here.
        /// </summary>
        public async Task<bool> Disconnect()
        {
            ResetAutoDisconnectToDefaultBehaviour();
            Detach();
            _cancelConnectTokenSource?.Cancel();

            return await BleDevice.Disconnect() == BLEDeviceState.Disconnected;
        }

        // This method is used internally to avoid resetting the auto disconnect behaviour if connect is called by internal methods
        private async Task DisconnectWithoutChangingAutoDisconnect()
        {
            // Same teardown as Disconnect, except that the auto-disconnect flag is left unchanged
            // and the resulting state is not checked.
            Detach();
            _cancelConnectTokenSource?.Cancel();

            await BleDevice.Disconnect();
        }
        
        // This method disconnects (but keeps the device in cache) but only if auto disconnect behaviour is set to enabled 
        private async Task AutoDisconnect()
        {
            // After an explicit public Connect this is skipped, so commands leave the link open.
            if (AutoDisconnectIsEnabled)
            {
                await Disconnect();
            }
        }

        // This method resets the state of auto disconnect behaviour to the default value (enabled)
        private void ResetAutoDisconnectToDefaultBehaviour()
        {
            AutoDisconnectIsEnabled = true;
        }
        
        private void DisableAutoDisconnect()
        {
            AutoDisconnectIsEnabled = false;
        }

        private async Task<bool> ConnectAndDisableAutoDisconnect(int timeout, bool onlyDiscoverUnEncryptedCharacteristics = false)
        {
            // The flag is changed only after a successful connect, so a failed attempt leaves the
            // previous behaviour in place.
            var isConnected = await ConnectWithoutChangingAutoDisconnect(timeout, onlyDiscoverUnEncryptedCharacteristics);

            if (isConnected)
            {
                DisableAutoDisconnect();
            }

            return isConnected;
        }

        /// <summary>
        /// Returns true at once when already connected, with no new discovery, so discovery and
        /// handler attachment happen only when a connect actually takes place. The token source
        /// created here cancels itself after the timeout, which bounds the polling in
        /// ConnectToDevice but not the discovery that follows.
        /// </summary>
        private async Task<bool> ConnectWithoutChangingAutoDisconnect(
            int timeout = DefaultConnectTimeout,
            bool onlyDiscoverUnEncryptedCharacteristics = false)
        {
            if (BleDevice?.State == BLEDeviceState.Connected)
            {
                return true;
            }

            _cancelConnectTokenSource = new CancellationTokenSource(timeout);
            await ConnectToDevice(_cancelConnectTokenSource.Token, timeout);

            if (BleDevice?.State != BLEDeviceState.Connected)
            {
                Logger.Error("[Instance {1}] Failed to connect to device within {0} ms", timeout, _instanceId);
                return false;
            }

            // The streamer-only path finds just the pairing reservation characteristic. Commands
            // need the full path, which finds the control point and status characteristics.
            if (onlyDiscoverUnEncryptedCharacteristics)
            {
                await DiscoverStreamerService();
                await AttachPairingReservationCharacteristic();
                return BleDevice.State == BLEDeviceState.Connected;
            }
            else
            {
                await Discover();
                return BleDevice.State == BLEDeviceState.Connected;
            }
        }

        #endregion

        #region Firmware update

        internal IAccessoryFirmwareUpdate FirmwareUpdate { get; private set; }

        /// <summary>
        /// Connects without changing auto-disconnect, starts timing, and subscribes to the updater
        /// before starting it so early events are caught. Returning true only means Start returned;
        /// the outcome arrives through FirmwareUpdateCompleted.
        /// </summary>
        public async Task<bool> StartFirmwareUpdate(BleProtocol bleProtocol, FirmwareUpdatePackageData firmwarePackage)
        {
            if (!await ConnectWithoutChangingAutoDisconnect())
                return false;

            _firmwareUpdateStopwatch = Stopwatch.StartNew();
            AttachFirmwareUpdate();
            await FirmwareUpdate.Start(bleProtocol, firmwarePackage);
            return true;
        }

        /// <summary>
        /// Unsubscribes before stopping, so any Completed or Progress raised afterwards is not
        /// relayed. It then disconnects only if auto-disconnect is enabled and records the elapsed
        /// time.
        /// </summary>
        public async Task StopFirmwareUpdate()
        {
            DetachFirmwareUpdate();
            FirmwareUpdate.Stop();
            await AutoDisconnect();

            _firmwareUpdateStopwatch.Stop();
            FirmwareUpdateElapsedTime = _firmwareUpdateStopwatch.Elapsed;

            Logger.Info("Firmware update stopped after {0}", FirmwareUpdateElapsedTime.ToString());
        }

        private void AttachFirmwareUpdate()
        {
            // Handlers are added without removing them first. Each StartFirmwareUpdate must
            // therefore be paired with StopFirmwareUpdate or Dispose, or the events will be
            // relayed more than once. The completion handler does not unsubscribe them.
            FirmwareUpdate.Completed += FirmwareUpdate_Completed;
            FirmwareUpdate.Progress += FirmwareUpdate_Progress;
        }

        private void DetachFirmwareUpdate()
        {
            FirmwareUpdate.Completed -= FirmwareUpdate_Completed;
            FirmwareUpdate.Progress -= FirmwareUpdate_Progress;
        }

        private void FirmwareUpdate_Progress(object sender, float e)
        {
            // Elapsed time is refreshed on every progress report, so FirmwareUpdateElapsedTime is
            // current while the update runs.
            FirmwareUpdateElapsedTime = _firmwareUpdateStopwatch.Elapsed;

            FirmwareUpdateProgress?.Invoke(this, e);

            Logger.Debug("Firmware update progress: {0:P0} ({1})", e, FirmwareUpdateElapsedTime.ToString());
        }

        /// <summary>
        /// Stops timing. On success it waits 2 s and sends RestartDevice, ignoring its result. It
        /// then removes the characteristic handlers and only after that tells subscribers the
        /// outcome.
        /// </summary>
        private async void FirmwareUpdate_Completed(object sender, bool successful)
        {
            _firmwareUpdateStopwatch.Stop();
            FirmwareUpdateElapsedTime = _firmwareUpdateStopwatch.Elapsed;

            if (successful)
            {
                Logger.Info("Firmware update successfully completed after {0}, initiating restart", FirmwareUpdateElapsedTime.ToString());

                await Task.Delay(RestartDelay);
                await RestartDevice();

                Logger.Info("Restart has been sent to the accessory");
            }
            else
            {
                Logger.Error("Firmware update failed after {0}", FirmwareUpdateElapsedTime.ToString());
            }

            // Runs on both the success and failure paths, so characteristic notifications stop
            // after any completion.
            Detach();

            FirmwareUpdateCompleted?.Invoke(this, successful);
        }

        #endregion

        #region System.IDisposable

        //Standard IDispose implementation based on http://msdn.microsoft.com/en-us/library/system.idisposable(v=vs.80).aspx
        ~AccessoryDevice()
        {
            // Finalizer path: with disposing false nothing is released; the object is only marked
            // as disposed.
            Dispose(false);
        }

        public void Dispose()
        {
            // Suppresses finalization before disposing, so the finalizer never runs for an object
            // disposed here.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected void Dispose(bool disposing)
        {
            // A second call returns here, so Dispose can be called more than once.
            if (_isDisposed)
                return;

            if (disposing)
            {
                // Handlers are removed before the references are nulled, because both detach
                // methods need them. The link itself is not disconnected, and the BleDevice getter
                // can still create a device from UUID afterwards.
                DetachFirmwareUpdate();
                FirmwareUpdate = null;

                Detach();

                GNacService = null;
                ControlPointCharacteristic = null;
                StatusCharacteristic = null;
                FwuStatusEPCharacteristic = null;
                FwuCertCharacteristic = null;
                FwuImageDataCharacteristic = null;
                FwuPSMCharacteristic = null;
                PairingReservationCharacteristic = null;

                BleDevice = null;
            }

            _isDisposed = true;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Wall-clock milliseconds since start, truncated to a whole number, used only for timing
        /// logs.
        /// </summary>
        private long GetElapsed(DateTime start) => (long) DateTime.Now.Subtract(start).TotalMilliseconds;

        /// <summary>
        /// Values match the signed first byte of a status reply. NoStatusResult is also returned
        /// locally by InteractWithDevice when no reply was obtained.
        /// </summary>
        private enum AccessoryStatusResult : sbyte
        {
            NoStatusResult = -4,
            FailedOperation = -3,
            IllegalParameter = -2,
            UnknownCommand = -1,
            OperationSuccessful = 0
        }

        #endregion
    }
}
