/*
 * Tracks one device seen while scanning: its latest advertisement package, display name, last-seen
 * time and an average of its last three signal strengths. Equality and hash code use only the
 * device UUID, so collection lookups and removals match any item for the same device.
 */
using System;
using BLE;

namespace CyveZo.App.Accessory.Scanning
{
    public class AccessoryScanItem
    {
        private int _rssiCount;

        /// <summary>
        /// Ring buffer indexed by _rssiCount modulo 3, so each new reading overwrites the oldest
        /// one.
        /// </summary>
        readonly int[] _rssis = new int[3];

        public Guid Uuid => Device?.UUID ?? Guid.Empty;
        public IBLEDevice Device { get; }
        public string Name { get; set; }
        public AccessoryAdvertisementPackage AdvertisementPackage { get; set; }
        public float Rssi => CalculateRssi();
        public DateTime LastSeenUtc { get; private set; }
        public bool HasExpired =>
            DateTime.UtcNow - LastSeenUtc > AccessoryConstants.ScanItemExpirationTime;

        public AccessoryScanItem() { }

        public AccessoryScanItem(IBLEDevice device, BLEAdvertisementPackage advertisementPackage, int rssi)
        {
            Device = device;
            AdvertisementPackage = new AccessoryAdvertisementPackage(advertisementPackage);
            SetName();
            AddRssi(rssi);
            LastSeenUtc = DateTime.UtcNow;
        }

        private void SetName()
        {
            string updatedName = Device.Name;

            // Often it appears the name is not available in the device for some reason
            // In such cases we fall back to the name in advertisement package (if it's any)
            if (!string.IsNullOrEmpty(AdvertisementPackage?.LocalName))
            {
                updatedName = AdvertisementPackage?.LocalName;
            }

            Name = updatedName;
        }

        private void AddRssi(int rssi)
        {
            _rssis[_rssiCount++ % _rssis.Length] = rssi;
        }

        public void UpdateData(BLEAdvertisementPackage advertisementPackage, int rssi)
        {
            AdvertisementPackage.UpdatePackageData(advertisementPackage);
            SetName();
            AddRssi(rssi);
            LastSeenUtc = DateTime.UtcNow;
        }

        private float CalculateRssi()
        {
            int rssi = 0;
            // Averages only the slots filled so far. Readings -60, -70, -80, -50 leave -50, -70,
            // -80 in the buffer and give about -66.7. With no readings the count is zero and the
            // result is NaN.
            int count = Math.Min(_rssis.Length, _rssiCount);
            for (int i = 0; i < count; i++)
            {
                rssi += _rssis[i];
            }

            return rssi / (float)count;
        }

        public override int GetHashCode()
        {
            return Uuid.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj is AccessoryScanItem item)
            {
                return Uuid.Equals(item.Uuid);
            }

            return false;
        }
    }
}
