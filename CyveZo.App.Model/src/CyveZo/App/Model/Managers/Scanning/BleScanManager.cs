/*
 * Finds hearing instruments over Bluetooth LE and groups them into left/right pairs. Each search
 * cycle clears the per-cycle lists, then scans for one monitoring interval, keeping advertisements
 * that ScannedDevicesFound accepts. It then connects to each connectable candidate and to each
 * bonded device in turn, filling BleScanHiItem records from the platform. Last, SortAndPairDevices
 * builds FoundPairs from ResolvedDevices. Initialize must run before SearchForDevices, and
 * IsSearching stops a second search from starting while one runs. Subclasses hook in through
 * OnScanCycleChanged, ResolvedDevices and ConnectAndReadFromPlatform.
 */
using BLE;
using Common.DataStructures;
using Common.Extensions;
using Common.Logging;
using BLE.HI;
using BLE.HI.Fit;
using Model.Helpers;
using Model.Managers.Scanning.Configuration;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Model.Managers.Scanning
{
    public class BleScanManager : IBleScanManager
    {
        /// <summary>
        /// Passed to IBLEDevice.Connect unless the item has a zero OwnId. A null item gives
        /// result?.OwnId == null, and null != 0 is true, so bonded devices read with a null item
        /// always get this shorter timeout.
        /// </summary>
        private const int ConnectTimeout = 2000;
        // The P4 and P5 instruments take longer to connect in BluetoothLE.
        private const int P4P5ConnectTimeout = 10000;

        /// <summary>
        /// Protected so subclasses can reach the same BLE manager that scanning uses.
        /// </summary>
        protected readonly IBLEManager _bleManager;
        private readonly IHIPlatformDeviceManager _platformDeviceManager;
        /// <summary>
        /// Service UUIDs used both to connect the platform and as the base scan filter; the
        /// constructor ensures the list always holds at least GNService.
        /// </summary>
        private readonly List<Guid> _serviceUUIDs;
        private bool _initialized = false;
        private bool _isSearching;
        /// <summary>
        /// Minimum item RSSI for a scan result to enter FoundDevices. With the default, an item at
        /// -55 is added and one at -70 is not.
        /// </summary>
        private int _discoverDeviceRssiThreshold = -60;
        /// <summary>
        /// Scan length per cycle, also used as the delay. With zero, no scan is started and
        /// Task.Delay returns at once, so only connect-and-detect and bonded discovery run.
        /// </summary>
        private TimeSpan _defaultMonitoringInterval = TimeSpan.FromSeconds(10);

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<BleScanManager>();

        /// <summary>
        /// Emptied at the start of every cycle and set again by SortAndPairDevices;
        /// SearchForDevices returns this list.
        /// </summary>
        protected List<BleScanPair> FoundPairs { get; private set; } = new List<BleScanPair>();

        /// <summary>
        /// Builds a new list on each read, so ConnectAndDetect loops over a copy and not over
        /// FoundDevices itself.
        /// </summary>
        protected List<BleScanHiItem> ConnectableFoundDevices => FoundDevices.Where(hiItem => hiItem.IsConnectable).ToList();

        /// <summary>
        /// Reloaded each cycle from the devices RetrieveDevices returns for the ASHA service; it is
        /// observable, so listeners see each reload.
        /// </summary>
        public ObservableCollection<IBLEDevice> KnownDevices { get; } = new ObservableCollection<IBLEDevice>();

        /// <summary>
        /// Bonded devices whose last platform read gave a result; entries leave when a read fails
        /// or when the device is no longer in KnownDevices.
        /// </summary>
        protected List<IBLEDevice> KnownConnectableDevices { get; } = new List<IBLEDevice>();

        /// <summary>
        /// Holds scan results at or above the RSSI threshold, plus resolved bonded items, which are
        /// put at the front.
        /// </summary>
        protected List<BleScanHiItem> FoundDevices { get; set; } = new List<BleScanHiItem>();

        /// <summary>
        /// Devices are matched by UUID only, not by reference.
        /// </summary>
        protected bool IsKnown(IBLEDevice device)
        {
            return KnownDevices.Any(knownDevice => device.UUID == knownDevice.UUID);
        }

        /// <summary>
        /// SortAndPairDevices pairs from this list, so an override changes which items can be
        /// paired.
        /// </summary>
        protected virtual List<BleScanHiItem> ResolvedDevices => FoundDevices;

        /// <summary>
        /// Every accepted advertisement of the cycle, one item per UUID whatever its RSSI;
        /// FoundDevices takes a subset of these same item objects.
        /// </summary>
        private IList<BleScanHiItem> ScanResultDevices { get; } = new List<BleScanHiItem>();

        /// <summary>
        /// Every assignment raises SearchingChanged, even when the value does not change.
        /// </summary>
        private bool IsSearching
        {
            get => _isSearching;
            set
            {
                _isSearching = value;
                SearchingChanged?.Invoke(this, _isSearching);
            }
        }

        public event EventHandler<ScanningEvent> ScanStatusChanged;
        public event EventHandler<bool> SearchingChanged;


        private bool FoundAnyInstruments => FoundPairs.Any();

        public BleScanManager(IBLEManager bleManager, IHIPlatformDeviceManager platformDeviceManager)
        {
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _platformDeviceManager = platformDeviceManager ?? throw new ArgumentNullException(nameof(platformDeviceManager));
            _serviceUUIDs = HearingInstrumentCheckerJSON.Services ?? new List<Guid>();

            if (!_serviceUUIDs.Any())
            {
                _serviceUUIDs.Add(GNConstants.GNService);
            }
        }

        /// <summary>
        /// Runs only once: later calls return early and ignore their configuration, so use
        /// Configure to change settings afterwards. A null configuration keeps the defaults.
        /// </summary>
        public void Initialize(IScanManagerConfiguration configuration)
        {
            if (_initialized)
            {
                return;
            }

            _bleManager.Initialize();
            _initialized = true;

            if (configuration == null)
            {
                return;
            }

            _discoverDeviceRssiThreshold = configuration.DiscoverDeviceRssiThreshold;
            _defaultMonitoringInterval = configuration.DefaultMonitoringInterval;
        }

        /// <summary>
        /// Does not check for null, so configuration must not be null; it does not need Initialize
        /// to have run.
        /// </summary>
        public void Configure(IScanManagerConfiguration configuration)
        {
            _discoverDeviceRssiThreshold = configuration.DiscoverDeviceRssiThreshold;
            _defaultMonitoringInterval = configuration.DefaultMonitoringInterval;
        }

        /// <summary>
        /// Empty hook that Find and the connect steps call at each stage; overrides get the item
        /// when one has been resolved.
        /// </summary>
        protected virtual void OnScanCycleChanged(ScanCycleEvent scanCycleEvent, BleScanHiItem parameter = null)
        {
        }

        /// <summary>
        /// The default token is never cancelled. With loopWhileNoMatch false, one cycle runs and
        /// the result may be an empty list.
        /// </summary>
        public async Task<List<BleScanPair>> SearchForDevices(CancellationToken cancellationToken = new CancellationToken(), bool loopWhileNoMatch = true)
        {
            if (!_initialized)
            {
                var message = $"'{GetType().Name}' has not been initialized. Please call {GetType().Name}.Initialize() first.";
                Logger.Error(message);
                throw new InvalidOperationException(message);
            }

            do
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A call made while a search runs returns a new empty list at once. It does not
                // wait, and it does not stop the running scan.
                if (IsSearching)
                {
                    return new List<BleScanPair>();
                }
                // Stops any earlier scan and clears IsSearching so that Find's own guard lets it
                // start.
                StopScanning();
                await Find(cancellationToken, loopWhileNoMatch);
            } while (loopWhileNoMatch && !FoundPairs.Any());

            return FoundPairs;
        }

        public void StopScanning()
        {
            _bleManager.StopScanning();
            IsSearching = false;
        }

        #region Private Methods

        /// <summary>
        /// Only bonded devices are read. On success the device moves to the end of
        /// KnownConnectableDevices and its item goes into FoundDevices; a null result only removes
        /// it.
        /// </summary>
        private async Task PopulateFoundDeviceFromPairedBluetoothDevices(IBLEDevice device, CancellationToken cancellationToken)
        {
            if (device.BondedState != BLEBondState.Bonded)
            {
                Logger.Trace("Skipping {0} because it isn't bounded", device.UUID);
                return;
            }

            BleScanHiItem result = await ConnectAndReadFromPlatform(device, null, cancellationToken);
            if (result != null)
            {
                KnownConnectableDevices.RemoveAll(item => item.UUID == device.UUID);
                KnownConnectableDevices.Add(device);

                OnScanCycleChanged(ScanCycleEvent.ResolvedDevice, result);

                // Matching is by OwnId, not UUID, so a scanned item for the same instrument is
                // replaced by the bonded read rather than listed twice.
                FoundDevices.RemoveAll(x => x.OwnId == result.OwnId);
                // Putting the item at the front makes SortAndPairDevices visit bonded items first,
                // so their name and side decide the pair.
                FoundDevices.Insert(0, result);
            }
            else
            {
                KnownConnectableDevices.RemoveAll(item => item.UUID == device.UUID);
            }
        }

        /// <summary>
        /// Returns true whenever any bonded device was retrieved, even if none of them could be
        /// read.
        /// </summary>
        private async Task<bool> DiscoverFromBluetoothMenu(CancellationToken cancellationToken)
        {
            Logger.Info("DiscoverFromBluetoothMenu started");
            var startTime = DateTime.Now;

            KnownDevices.Reload(await _bleManager.RetrieveDevices(new List<Guid> { GNConstants.ASHAService }));

            // Prunes devices that the reload above removed from KnownDevices before they are read
            // again.
            KnownConnectableDevices.RemoveAll(item => !IsKnown(item));

            foreach (var device in KnownDevices)
            {
                await PopulateFoundDeviceFromPairedBluetoothDevices(device, cancellationToken);
            }

            Logger.Info("DiscoverFromBluetoothMenu ended ({0} ms)", (DateTime.Now - startTime).TotalMilliseconds);

            return KnownDevices.Any();
        }

        /// <summary>
        /// A nested call returns at once. The finally block clears IsSearching and stops scanning
        /// on any exit, including cancellation, which Task.Delay reports as an
        /// OperationCanceledException.
        /// </summary>
        private async Task Find(CancellationToken cancellationToken, bool loopWhileNoMatch)
        {
            if (IsSearching)
            {
                return;
            }

            try
            {
                IsSearching = true;

                do
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // Clearing here restarts RSSI sampling and threshold checks from nothing each
                    // cycle.
                    ScanResultDevices.Clear();
                    FoundDevices.Clear();
                    FoundPairs = new List<BleScanPair>();

                    OnScanCycleChanged(ScanCycleEvent.CycleStarted);

                    var serviceGuids = GetDiscoveryServiceUUIDs();

                    if (_defaultMonitoringInterval > TimeSpan.Zero)
                    {
                        _bleManager.StartScanning(ScannedDevicesFound, serviceGuids.ToList());
                    }

                    await Task.Delay(_defaultMonitoringInterval, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    _bleManager.StopScanning();
                    // Only connectable items go on to connect-and-detect and pairing.
                    FoundDevices.RemoveAll(device => !device.IsConnectable);

                    OnScanCycleChanged(ScanCycleEvent.MonitoringCompleted);

                    // Errors other than cancellation are logged inside, so the cycle still goes on
                    // to bonded discovery.
                    await ConnectAndDetect(cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    if (await DiscoverFromBluetoothMenu(cancellationToken))
                    {
                        Logger.Info("Found instruments from DiscoverFromBluetoothMenu()");
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    SortAndPairDevices();

                    BleScanHIItemExtension.PrintFoundPairs(Logger, FoundPairs, FoundDevices);

                    OnScanCycleChanged(ScanCycleEvent.CycleCompleted);
                }
                while (loopWhileNoMatch && !FoundAnyInstruments);
            }
            finally
            {
                IsSearching = false;
                _bleManager.StopScanning();
            }
        }

        /// <summary>
        /// Android also scans for LeaService and iOS for ASHAService. Distinct drops a service that
        /// is already in _serviceUUIDs.
        /// </summary>
        private IEnumerable<Guid> GetDiscoveryServiceUUIDs()
        {
            IEnumerable<Guid> serviceGuids = _serviceUUIDs;

            if (_bleManager.Platform == PlatformOS.Android)
            {
                serviceGuids = serviceGuids.Concat(new[] { GNConstants.LeaService });
            }

            if (_bleManager.Platform == PlatformOS.iOS)
            {
                serviceGuids = serviceGuids.Concat(new[] { GNConstants.ASHAService });
            }

            return serviceGuids.Distinct().ToList();
        }

        /// <summary>
        /// Scan callback. It keeps one item per UUID in ScanResultDevices and adds it to
        /// FoundDevices once, when its RSSI first reaches the threshold. A device first seen below
        /// the threshold can still be added later, when its RSSI rises. Exceptions are logged and
        /// swallowed so one bad advertisement does not break the scan.
        /// </summary>
        private void ScannedDevicesFound(IBLEDevice device, BLEAdvertisementPackage advertisementData, int rssi)
        {
            try
            {
                var hiAdvertisementPackage = new HIAdvertisementPackage(advertisementData);
                if (!IsAcceptedIdentity(hiAdvertisementPackage))
                {
                    return;
                }

                // An advertisement with a zero network id that still asks for fitting data is
                // skipped, and no item is created or updated for it.
                if (hiAdvertisementPackage.OwnNetworkId == 0 && hiAdvertisementPackage.ShouldReadFittingData)
                {
                    Logger.Trace("Ignoring device since it's not in expected state {0}", device.UUID);
                    return;
                }

                // get the existing BleScanHiItem or create a new one
                var foundDevice = ScanResultDevices.FirstOrDefault(d => d.Device.UUID == device.UUID);
                if (foundDevice == null)
                {
                    foundDevice = CreateBleScanHiItem(device, hiAdvertisementPackage, rssi);

                    ScanResultDevices.Add(foundDevice);
                }
                else
                {
                    foundDevice.UpdateAdvertisementData(hiAdvertisementPackage);
                    foundDevice.AddRssi(rssi);
                }

                // Product and brand only change for a nonzero ProductId, so a later advertisement
                // without them keeps the earlier values.
                if (hiAdvertisementPackage.ProductId != 0)
                {
                    foundDevice.ProductId = hiAdvertisementPackage.ProductId;
                    foundDevice.BrandId = hiAdvertisementPackage.Brand;
                }

                if (foundDevice.Rssi >= _discoverDeviceRssiThreshold && FoundDevices.FirstOrDefault(d => d.Device.UUID == device.UUID) == null)
                {
                    //Only add a device if rssi is higher then threshold
                    FoundDevices.Add(foundDevice);
                    Logger.Trace($"FOUND UUID: {device.UUID}, RSSI: {foundDevice.Rssi}, ShouldReadFittingData: {hiAdvertisementPackage.ShouldReadFittingData}");
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, nameof(ScannedDevicesFound));
            }
        }

        /// <summary>
        /// On iOS it needs the GN provider flag and connectable flags, with no GNAc service data.
        /// On Android, any advertisement listing LeaService is accepted; otherwise it must be
        /// connectable, list GNService, and carry no ASHA, broadcast audio scan or GNAc service
        /// data. Every other platform is rejected.
        /// </summary>
        private bool IsAcceptedIdentity(HIAdvertisementPackage hiAdvertisementPackage)
        {
            switch (_bleManager.Platform)
            {
                case PlatformOS.iOS:
                    if (hiAdvertisementPackage.IsGnProvider &&
                        hiAdvertisementPackage.AdvertisementFlags != null &&
                        hiAdvertisementPackage.AdvertisementFlags.IsConnectable
                        && !hiAdvertisementPackage.ServiceDataUUIDs.Exists(service => service == AccessoryConstants.GNAcService))
                    {
                        return true;
                    }
                    break;
                case PlatformOS.Android:
                    {
                        if (hiAdvertisementPackage.Services.Contains(GNConstants.LeaService))
                        {
                            return true;
                        }

                        if ((hiAdvertisementPackage.AdvertisementFlags?.IsConnectable ?? false) &&
                            hiAdvertisementPackage.Services.Contains(GNConstants.GNService) &&
                            !hiAdvertisementPackage.ServiceDataUUIDs.Exists(service => service == GNConstants.ASHAService || service == GNConstants.BroadcastAudioScanService || service == AccessoryConstants.GNAcService))
                        {
                            return true;
                        }
                    }
                    break;
                default:
                    break;

            }

            return false;
        }

        /// <summary>
        /// Devices are read one after another. The returned value is ignored because each existing
        /// item is filled in place, and ResolvedDevice is raised even when the read failed. The
        /// catch wraps the whole loop, so an exception escaping one iteration skips the rest.
        /// </summary>
        private async Task ConnectAndDetect(CancellationToken cancellationToken)
        {
            Logger.Info("ConnectAndDetect started");
            var startTime = DateTime.Now;

            try
            {
                foreach (var device in ConnectableFoundDevices)
                {
                    await ConnectAndReadFromPlatform(device.Device, device, cancellationToken);
                    OnScanCycleChanged(ScanCycleEvent.ResolvedDevice, device);
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Logger.Error(e, nameof(ConnectAndDetect));
            }
            finally
            {
                Logger.Info("ConnectAndDetect ended ({0} ms)", (DateTime.Now - startTime).TotalMilliseconds);
            }
        }

        /// <summary>
        /// Returns the given item, filled in on success and left unchanged on a failed connect or a
        /// read error. It returns null for GnWireless platforms, or when no item was given and
        /// nothing could be read.
        /// </summary>
        protected virtual async Task<BleScanHiItem> ConnectAndReadFromPlatform(IBLEDevice bleDevice, BleScanHiItem result, CancellationToken cancellationToken)
        {
            IHIPlatform platform = null;
            try
            {
                ScanStatusChanged?.Invoke(this, ScanningEvent.ResolvingHearingAid);

                // Connect and cache results
                if ((await bleDevice.Connect(result?.OwnId != 0 ? ConnectTimeout : P4P5ConnectTimeout)) == BLEDeviceState.Connected)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    platform = await _platformDeviceManager.Connect(bleDevice, _serviceUUIDs, cancellationToken);
                    cancellationToken.ThrowIfCancellationRequested();

                    // Returns before any read; the finally block still disconnects the platform.
                    if (platform.InterfaceType == HIInterfaceType.GnWireless)
                    {
                        return null;
                    }

                    var modelNumber = await platform.Get<DevInfoModelNumber>();
                    var fitFittingData = await platform.Get<FitFittingData>();
                    var deviceName = await platform.Get<GenAccDeviceName>();

                    // The three properties are fetched first, then read together in a single Read
                    // call before their values are used below.
                    await platform.Read(new IHIProperty[] { modelNumber, fitFittingData, deviceName }, null);

                    if (result == null)
                    {
                        result = new BleScanHiItem();
                    }

                    result.Uuid = bleDevice.UUID;
                    result.Device = bleDevice;
                    result.Name = deviceName?.GetDeviceName() ?? bleDevice.Name;
                    result.ModelNumber = modelNumber.GetModelNumber();

                    // Marked MFi capable when discovering LeaService on the device returns any
                    // service.
                    result.IsMFiCapable = (await bleDevice.DiscoverServices(new List<Guid> { GNConstants.LeaService })).Any();
                    result.IsLeAudioCapable = bleDevice.Services.Any(service => service.UUID == GNConstants.BroadcastAudioScanService);

                    // Depends on enum order: any interface type at or above AmbKit3Battery counts
                    // as random resolvable, which CheckForBimodal needs.
                    if (platform.InterfaceType >= HIInterfaceType.AmbKit3Battery)
                    {
                        result.IsRandomResolvable = true;
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    // Parsed model data from the fitting record is used first; otherwise the item
                    // is filled by reading characteristics.
                    if (fitFittingData?.ParsedData?.HiModelData != null)
                    {
                        Logger.Trace("Detecting {0} from Fit Fitting Data {1}", result.Uuid, new LogArgumentDeferred(() => BitConverter.ToString(fitFittingData.Data)));
                        result.PopulateFromHIModelData(fitFittingData.ParsedData.HiModelData);
                    }
                    else
                    {
                        Logger.Trace("Detecting {0} using Characteristics", result.Uuid);
                        await result.PopulateWithOutHIModelData(platform, cancellationToken);
                    }

                    Logger.Trace("Read info device {0}. Side: {1}, OwnID: {2}, OtherID: {3}, FirmwareRevision: {4}, SerialNumber: {5}, ModelNumber: {6}",
                        bleDevice.UUID, result.Side, result.OwnId, result.OtherId, result.FirmwareRevision, result.SerialNumber, result.ModelNumber);
                }
                else
                {
                    Logger.Error("Could not establish connect to device with UUID: {0}.", bleDevice.UUID);
                }
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Logger.Error(e, "Failed reading device with UUID: {0}.", bleDevice.UUID);
            }
            finally
            {
                // Runs on every path, so the link is released even when a read fails or
                // cancellation is requested. The cancellation check comes after it, so a cancel
                // throws only once the device has been disconnected.
                Disconnect(platform, bleDevice);
                cancellationToken.ThrowIfCancellationRequested();
            }

            return result;
        }

        /// <summary>
        /// A null platform means the platform connect was never reached or failed, so the raw BLE
        /// device is disconnected instead.
        /// </summary>
        private void Disconnect(IHIPlatform platform, IBLEDevice device)
        {
            if (platform == null)
            {
                _platformDeviceManager.Disconnect(device);
            }
            else
            {
                _platformDeviceManager.Disconnect(platform);
            }
        }

        /// <summary>
        /// Any advertisement not marked left-sided gives a Right item. The first RSSI sample is
        /// recorded here, and later ones come through AddRssi in ScannedDevicesFound.
        /// </summary>
        private BleScanHiItem CreateBleScanHiItem(IBLEDevice device, HIAdvertisementPackage advertisementData, int rssi)
        {
            var hiItem = new BleScanHiItem(advertisementData.IsLeftSide ? HearingInstrumentSide.Left : HearingInstrumentSide.Right)
            {
                Device = device,
                Uuid = device.UUID
            };

            hiItem.UpdateAdvertisementData(advertisementData);
            hiItem.AddRssi(rssi);

            return hiItem;
        }

        /// <summary>
        /// For each item not yet in a pair, the partner is the first other binaural item where
        /// partner.OtherId == hi.OwnId or hi.CalculateIdForOtherHi() == partner.OwnId. For example,
        /// a Left item with OwnId 5 and a Right item with OtherId 5 form one pair named after the
        /// Left item, and the Right item is then skipped because the pair already contains its
        /// UUID.
        /// </summary>
        protected void SortAndPairDevices()
        {
            List<BleScanPair> pairs = new List<BleScanPair>();

            foreach (var hi in ResolvedDevices)
            {
                if (pairs.Any(pair => pair.ContainsDevice(hi.Uuid)))
                {
                    continue;
                }

                var name = string.IsNullOrEmpty(hi.Name) ? hi.Device.Name : hi.Name;

                var bestMatch = ResolvedDevices
                    .Where(p => p != hi)
                    .Where(p => p.IsBinaural())
                    .Where(p => p.OtherId == hi.OwnId || hi.CalculateIdForOtherHi() == p.OwnId)
                    .FirstOrDefault();

                BleScanPair bleScanPair;
                // The current item's side picks its slot and the partner takes the other one. A
                // missing partner becomes an incomplete placeholder for the opposite side.
                if (hi.Side == HearingInstrumentSide.Left)
                {
                    if (bestMatch == null)
                    {
                        bestMatch = new InCompleteBleScanHiItem(HearingInstrumentSide.Right);
                    }
                    bleScanPair = new BleScanPair(hi, bestMatch, name);
                }
                else
                {
                    if (bestMatch == null)
                    {
                        bestMatch = new InCompleteBleScanHiItem(HearingInstrumentSide.Left);
                    }
                    bleScanPair = new BleScanPair(bestMatch, hi, name);
                }

                // Configuration is worked out from the current item alone, not from its partner.
                bleScanPair.Configuration = DetectHiConfiguration(bleScanPair, hi);

                // Pairs that compare equal through BleScanPair.Equals are kept once.
                if (!pairs.Any(pair => pair.Equals(bleScanPair)))
                {
                    pairs.Add(bleScanPair);
                }
            }

            // A single complete pair is enough to report complete hearing aids, even when other
            // pairs are incomplete.
            if (pairs.Any(d => d.IsComplete))
            {
                ScanStatusChanged?.Invoke(this, ScanningEvent.FoundCompleteHearingAids);
            }
            else if (pairs.Any())
            {
                ScanStatusChanged?.Invoke(this, ScanningEvent.FoundIncompleteHearingAids);
            }
            else
            {
                ScanStatusChanged?.Invoke(this, ScanningEvent.FoundNoHearingAids);
            }

            // Strongest pair first; OrderByDescending is stable, so pairs with the same RSSI keep
            // the order in which they were built.
            FoundPairs = pairs.OrderByDescending(p => p.PairRssi).ToList();
        }

        /// <summary>
        /// Undefined gives None. A monaural item, or a bimodal one whose partner is missing, maps
        /// to its own side: Right gives MonauralRight and any other side gives MonauralLeft.
        /// Everything else is Binaural.
        /// </summary>
        private HearingSystemConfiguration DetectHiConfiguration(BleScanPair bleScanPair, BleScanHiItem bleScanHiItem)
        {
            if (bleScanHiItem.IsConfigurationUndefined())
            {
                return HearingSystemConfiguration.None;
            }

            if (bleScanHiItem.IsMonaural())
            {
                return bleScanHiItem.Side == HearingInstrumentSide.Right
                    ? HearingSystemConfiguration.MonauralRight
                    : HearingSystemConfiguration.MonauralLeft;
            }

            if (CheckForBimodal(bleScanPair, bleScanHiItem))
            {
                return bleScanHiItem.Side == HearingInstrumentSide.Right
                    ? HearingSystemConfiguration.MonauralRight
                    : HearingSystemConfiguration.MonauralLeft;
            }

            return HearingSystemConfiguration.Binaural;
        }


        /// <summary>
        /// Bimodal is only checked when the pair lacks a real partner and the item was marked
        /// random resolvable during the platform read.
        /// </summary>
        private bool CheckForBimodal(BleScanPair bleScanPair, BleScanHiItem bleScanHiItem)
        {
            if (!MissingPartner(bleScanPair))
            {
                return false;
            }

            if (!bleScanHiItem.IsRandomResolvable)
            {
                return false;
            }

            return bleScanHiItem.IsBimodal(bleScanHiItem.OtherId);
        }

        private bool MissingPartner(BleScanPair bleScanPair)
        {
            return bleScanPair.LeftHearingInstrument is InCompleteBleScanHiItem || bleScanPair.RightHearingInstrument is InCompleteBleScanHiItem;
        }

        #endregion
    }
}
