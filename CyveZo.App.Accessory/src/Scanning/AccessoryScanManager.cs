/*
 * Runs a BLE scan for accessories and keeps FoundDevices, plus a dictionary keyed by UUID, in step
 * with what is being advertised. StartScanning registers DeviceFound as the scan callback, starts
 * the timers, then waits until its cancellation token is cancelled. StopScanning cancels that
 * token, stops the BLE scan and disposes the timers. The callback adds, refreshes or replaces
 * items, the cleanup timer drops items not seen within the expiry time, and the other timer pushes
 * advertisements into matching stored devices. All these paths, and clearing, lock the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Accessory.Device;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Accessory.Managers;
using BLE;
using Common.Logging;

namespace CyveZo.App.Accessory.Scanning
{
    public class AccessoryScanManager : IAccessoryScanManager, IDisposable
    {
        static private readonly ILogger Logger = LogProvider.LogManager.GetLogger<AccessoryScanManager>();

        /// <summary>
        /// This collection is changed under the dictionary lock, both by the scan callback and by
        /// timer callbacks that run on thread-pool threads.
        /// </summary>
        public ObservableCollection<AccessoryScanItem> FoundDevices { get; set; } = new ObservableCollection<AccessoryScanItem>();

        private readonly IBLEManager _bleManager;
        private readonly IAccessoryManager _accessoryManager;

        private Timer _cleanupTimer;
        private Timer _persistedAccessoriesUpdateTimer;
        private CancellationTokenSource _scanCancellationTokenSource;

        public event EventHandler<ScanningDeviceEventArgs> OnDeviceFound;
        public event EventHandler<ScanningDeviceEventArgs> OnDeviceLost;

        /// <summary>
        /// Holds at most one item per device UUID; FoundDevices mirrors its values.
        /// </summary>
        private readonly Dictionary<Guid, AccessoryScanItem> _cachedScanItems = new Dictionary<Guid, AccessoryScanItem>();

        public AccessoryScanManager(IBLEManager bleManager, IAccessoryManager accessoryManager)
        {
            _bleManager = bleManager;
            _accessoryManager = accessoryManager;
        }

        ~AccessoryScanManager()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only an explicit Dispose does work, and the finalizer path does nothing. The token
            // source is disposed here even when the caller of StartScanning supplied it.
            if (disposing)
            {
                StopScanning();
                _scanCancellationTokenSource?.Dispose();
                DetachEventHandlers();
            }
        }

        private bool IsScannerBusy
        {
            // Busy means a token source exists and has not been cancelled, so a cancelled earlier
            // scan does not block a new one.
            get { return _scanCancellationTokenSource != null && !_scanCancellationTokenSource.IsCancellationRequested; }
        }

        private static void DetachEventHandlers()
        {
        }

        public bool IsScanning => IsScannerBusy || _bleManager.IsScanning;

        public async Task StartScanning(CancellationTokenSource scanCancellationTokenSource = null, bool cleanUp = true)
        {
            Logger.Info("Start BLE scanning for accessory devices");
            if (IsScannerBusy)
            {
                Logger.Warn("There is another scan ongoing, please stop it and try again");
                return;
            }

            _scanCancellationTokenSource?.Cancel();

            _scanCancellationTokenSource = new CancellationTokenSource();
            // A caller-supplied source replaces the one just created, so cancelling it from
            // outside ends the scan.
            if (scanCancellationTokenSource != null)
            {
                _scanCancellationTokenSource = scanCancellationTokenSource;
            }

            try
            {                
                Logger.Trace("Clearing list of found accessories before starting a new scan");
                // Results from a previous scan are dropped before new callbacks can arrive.
                ClearAllScanningItems();

                if (cleanUp)
                {
                    _cleanupTimer =
                        new Timer(CleanupFoundDevices, null,
                            AccessoryConstants.ScanCleanupInterval,
                            AccessoryConstants.ScanCleanupInterval);
                }

                // This timer starts whatever cleanUp is set to. Its first tick comes after the
                // initial interval, and later ticks after the regular interval.
                _persistedAccessoriesUpdateTimer =
                    new Timer(UpdatePersistedAccessoryDevices, null,
                        AccessoryConstants.ScanItemInitialCacheUpdateInterval,
                        AccessoryConstants.ScanItemCacheUpdateInterval);

                _bleManager.StartScanning(DeviceFound, AccessoryConstants.ScanServiceUUIDs);
                // The task never gets a result, so the only way out is cancelling the token. The
                // await then throws TaskCanceledException, which is caught below, and the
                // registration is disposed on the way out.
                var tcs = new TaskCompletionSource<bool>();
                using (_scanCancellationTokenSource.Token.Register(() => tcs.TrySetCanceled()))
                    await tcs.Task;
            }
            catch (Exception e) when (e is TaskCanceledException || e is OperationCanceledException)
            {
                Logger.Debug("BLE scanning for accessory devices was cancelled");
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "BLE scanning for accessory devices ran into an error: {0}", exception.Message);
            }
            finally
            {
                Logger.Info("Found from BLE scanning, accessory devices: {0}", FoundDevices.Count);
                // Runs for cancellation and errors alike. After a stop through StopScanning, this
                // second call finds the token already cancelled, stops the BLE scan only if it is
                // still running, and disposes the timers again.
                StopScanning();
            }
        }

        private void UpdatePersistedAccessoryDevices(object state)
        {
            lock (_cachedScanItems)
            {
                try
                {
                    // An exception from one item ends the rest of this pass; the next tick starts
                    // over.
                    foreach (var scanItem in _cachedScanItems.Values)
                        UpdatePersistedAccessoryDevice(scanItem);
                }
                catch (Exception e)
                {
                    Logger.Error(e, "UpdatePersistedAccessoryDevices");
                }
            }
        }

        private void UpdatePersistedAccessoryDevice(AccessoryScanItem scanItem)
        {
            Logger.Trace("Updating persisted accessory UUID: {0}, Name: {1}, FW: {2}", scanItem.Uuid, scanItem.Name, scanItem.AdvertisementPackage.AccessoryFirmwareVersion);
            // StoredDevices deserializes fresh objects on each call, so the update is applied to
            // the instance returned here. A UUID with no stored device is skipped.
            _accessoryManager.StoredDevices().FirstOrDefault(x => x.UUID == scanItem.Uuid)
                ?.UpdateAdvertisementPackageData(scanItem.AdvertisementPackage);
        }

        private void CleanupFoundDevices(object state)
        {
            lock (_cachedScanItems)
            {
                try
                {
                    // All expired items are first removed from the dictionary. Each is then
                    // removed from FoundDevices, matched by UUID through AccessoryScanItem.Equals,
                    // and reported lost.
                    foreach (var scanItem in RemoveExpiredCachedScanItems())
                    {
                        Logger.Info("Lost Accessory UUID: {0}, RSSI: {1}, Name: {2}, LastSeenUtc: {3}", scanItem.Uuid, scanItem.Rssi, scanItem.Name, scanItem.LastSeenUtc);
                        FoundDevices.Remove(scanItem);
                        OnDeviceLost?.Invoke(this, new ScanningDeviceEventArgs(scanItem));
                        Logger.Trace("Found from BLE scanning after cleanup, accessory devices: {0}", FoundDevices.Count);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(e, "CleanupFoundDevices");
                }
            }
        }

        private void DeviceFound(IBLEDevice device, BLEAdvertisementPackage advertisementPackage, int rssi)
        {
            lock (_cachedScanItems)
            {
                try
                {
                    if (_cachedScanItems.TryGetValue(device.UUID, out AccessoryScanItem priorScanItem))
                    {
                        // Check if the existing scan item is stale and should be updated
                        AccessoryScanItem foundScanItem = new AccessoryScanItem(device, advertisementPackage, rssi);
                        if (!IsScanItemValid(foundScanItem))
                        {
                            return;
                        }

                        //in case value of certain fields have changed, 
                        //the existing scan item needs to be re-added to the found device list to ensure it is updated on BLE Accessory Scannescreen
                        if (IsScanItemStale(priorScanItem, foundScanItem))
                        {
                            _cachedScanItems.Remove(device.UUID);
                            FoundDevices.Remove(priorScanItem);
                            OnDeviceLost?.Invoke(this, new ScanningDeviceEventArgs(priorScanItem));
                            //NOTE: The foundScanItem will be added after this if block
                        }
                        else
                        {
                            // Unchanged items keep their instance and RSSI history; only the
                            // advertisement data, name, reading and last-seen time change.
                            priorScanItem.UpdateData(advertisementPackage, rssi);
                            return;
                        }
                    }

                    // Reached for unknown UUIDs, and for stale ones after their removal; the item
                    // is built and validated again.
                    AccessoryScanItem scanItem = new AccessoryScanItem(device, advertisementPackage, rssi);
                    if (!IsScanItemValid(scanItem))
                    {
                        return;
                    }

                    Logger.Info("New device found UUID: {0}, RSSI: {1}, Name: {2}, FW: {3}, Bondable: {4}", scanItem.Uuid, scanItem.Rssi,
                        scanItem.Name, scanItem.AdvertisementPackage?.AccessoryFirmwareVersion,
                        scanItem.AdvertisementPackage?.IsBondable);
                    // The stored-device update runs before OnDeviceFound, so handlers see the
                    // stored devices already updated.
                    _cachedScanItems.Add(device.UUID, scanItem);
                    FoundDevices.Add(scanItem);
                    UpdatePersistedAccessoryDevice(scanItem);
                    OnDeviceFound?.Invoke(this, new ScanningDeviceEventArgs(scanItem));
                }
                catch (Exception e)
                {
                    Logger.Error(e, "DeviceFound");
                }
            }
        }

        private static bool IsScanItemValid(AccessoryScanItem foundScanItem)
        {
            // An item counts as an accessory only when its service data block was decoded, so the
            // serial number is set, and its type maps to something other than None. The null
            // checks cover a missing package.
            return foundScanItem.AdvertisementPackage?.Serialnumber != null 
                   && foundScanItem.AdvertisementPackage?.AccessoryType != null
                   &&  foundScanItem.AdvertisementPackage?.AccessoryType != AccessoryType.None;
        }

        private static bool IsScanItemStale(AccessoryScanItem existingScanItem, AccessoryScanItem foundScanItem)
        {
            bool itemIsStale = false;

            //compare values of fields with possible changes
            if (existingScanItem.Name != foundScanItem.Name)
            {
                Logger.Info("Found device is stale and will be removed and re-added due to name change: {0} -> {1}", existingScanItem.Name, foundScanItem.Name);
                itemIsStale = true;
            }
            // Version's inequality operator compares by value, so equal versions from separate
            // parses count as unchanged. Null on both sides is also equal, while a version
            // appearing or disappearing counts as a change.
            if (existingScanItem.AdvertisementPackage?.AccessoryFirmwareVersion != foundScanItem.AdvertisementPackage?.AccessoryFirmwareVersion)
            {
                Logger.Info("Found device is stale and will be removed and re-added due to firmware version change: {0} -> {1}", existingScanItem.AdvertisementPackage?.AccessoryFirmwareVersion, foundScanItem.AdvertisementPackage?.AccessoryFirmwareVersion);
                itemIsStale = true;
            }
            if (existingScanItem.AdvertisementPackage?.IsBondable != foundScanItem.AdvertisementPackage?.IsBondable)
            {
                Logger.Info("Found device is stale and will be removed and re-added due to bondable change: {0} -> {1}", existingScanItem.AdvertisementPackage?.IsBondable, foundScanItem.AdvertisementPackage?.IsBondable);
                itemIsStale = true;
            }

            return itemIsStale;
        }

        public void ClearFoundDevices()
        {
            Logger.Info("Clearing list of found accessories");
            ClearAllScanningItems();
        }

        private void ClearAllScanningItems()
        {
            lock (_cachedScanItems)
            {
                _cachedScanItems.Clear();
                FoundDevices.Clear();
            }
        }

        public void StopScanning()
        {
            Logger.Info("Stop BLE scanning for accessory devices");
            if (IsScannerBusy)
            {
                // Cancelling wakes the await in StartScanning, whose finally block calls this
                // method again.
                _scanCancellationTokenSource.Cancel();
            }

            if (_bleManager.IsScanning)
            {
                _bleManager.StopScanning();
            }

            _cleanupTimer?.Dispose();
            _persistedAccessoriesUpdateTimer?.Dispose();
        }

        private List<AccessoryScanItem> RemoveExpiredCachedScanItems()
        {
            var expiredScanItems = new List<AccessoryScanItem>();
            // Keys are copied into a list first, so entries can be removed from the dictionary
            // while looping.
            foreach (var deviceKey in _cachedScanItems.Where(scanItem => scanItem.Value.HasExpired)
                .Select(scanItem => scanItem.Key)
                .ToList())
            {
                expiredScanItems.Add(_cachedScanItems[deviceKey]);
                _cachedScanItems.Remove(deviceKey);
            }

            return expiredScanItems;
        }
    }
}
