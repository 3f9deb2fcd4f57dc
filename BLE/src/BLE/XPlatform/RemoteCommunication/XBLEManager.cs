using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;
using CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider;

namespace BLE.XPlatform.RemoteCommunication
{
    /// <summary>
    /// The phone's Bluetooth manager as the remote peripheral sees it: it scans through the
    /// manager (on the invoker) and keeps the devices found, one per id, with their advertisement.
    /// </summary>
    public class XBLEManager : IBleCentral, IDisposable
    {
        protected readonly IBLEManager manager;
        private readonly IXBLEInvoker invoker;
        private readonly Dictionary<Guid, XBleDevice> found = new Dictionary<Guid, XBleDevice>();

        public XBLEManager(IBLEManager manager, IXBLEInvoker invoker)
        {
            this.manager = manager ?? throw new ArgumentNullException(nameof(manager));
            this.invoker = invoker ?? throw new ArgumentNullException(nameof(invoker));
        }

        /// <summary>
        /// Every write asks for the device's response, whatever the request said (for a remote
        /// end that cannot handle writes without response).
        /// </summary>
        public bool ForceWriteReliable { get; set; }

        public IEnumerable<IBleDevice> FoundDevices
        {
            get
            {
                lock (found)
                {
                    return found.Values.ToList();
                }
            }
        }

        /// <summary>
        /// Forgets the devices found before, scans for the duration, then stops. The manager has
        /// one scan mode, so scanType does not change it.
        /// </summary>
        public virtual async Task StartScanning(TimeSpan duration, ScanType scanType, params Uuid[] uuids)
        {
            ClearDiscoveredDevices();
            var services = uuids == null || uuids.Length == 0 ? null : uuids.Select(u => u.Value).ToList();
            invoker.Invoke(new IXBLAction<bool>(() =>
            {
                manager.StartScanning(HandleFoundScannedDevice, services);
                return true;
            }));
            await Task.Delay(duration);
            await StopScanning();
        }

        public virtual Task StopScanning()
        {
            invoker.Invoke(new IXBLAction<bool>(() =>
            {
                if (manager.IsScanning)
                {
                    manager.StopScanning();
                }
                return true;
            }));
            return Task.CompletedTask;
        }

        public virtual IHearingInstrumentIdentityProvider CreateIdentityProvider()
        {
            return new XBLEHearingInstrumentProvider(this);
        }

        public void Dispose()
        {
            StopScanning();
            ClearDiscoveredDevices();
        }

        protected void ClearDiscoveredDevices()
        {
            lock (found)
            {
                found.Clear();
            }
        }

        /// <summary>
        /// A device found again replaces the one kept, with its newer advertisement.
        /// </summary>
        protected void HandleFoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertisement, int rssi)
        {
            lock (found)
            {
                found[device.UUID] = new XBleDevice(this, device, advertisement);
            }
        }

        internal BLEAdvertisementPackage AdvertisementOf(IBleDevice device)
        {
            lock (found)
            {
                return found.TryGetValue(device.DeviceId, out var kept) ? kept.Advertisement : null;
            }
        }
    }
}
