/*
 * A GATT service on a device; DiscoverCharacteristics takes optional UUIDs, defaulting to null.
 * RSSINotify, declared here too, passes a device and a float RSSI.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BLE
{
	public delegate void RSSINotify(IBLEDevice device, float rssi);
    public interface IBLEService
    {
        Guid UUID { get; }
        string Name { get; }
        IBLEDevice Device { get; }
        List<IBLECharacteristics> Characteristics { get; }
        Task<List<IBLECharacteristics>> DiscoverCharacteristics(List<Guid> characteristicsUUID = default(List<Guid>));
    }
}
