/*
 * Creates, looks up and disconnects platforms per BLE device. Connect takes optional service
 * UUIDs, defaulting to null, and a cancellation token. Disconnect accepts either the platform or
 * its device.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace BLE.HI
{
    public interface IHIPlatformDeviceManager
    {
        Task<IHIPlatform> Connect(IBLEDevice device, List<Guid> serviceUUIDs = default(List<Guid>), CancellationToken token = default(CancellationToken));
        IHIPlatform Get(IBLEDevice device);
        void Disconnect(IHIPlatform platform);
        void Disconnect(IBLEDevice device);
    }
}
