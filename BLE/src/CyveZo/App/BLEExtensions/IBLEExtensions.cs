/*
 * Provides helpers over the BLE interfaces: waiting for a device to reach a state, finding a
 * single service or characteristic by UUID, and reading a characteristic's bytes. A null device or
 * service yields false or null instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using Common.Events;

namespace CyveZo.App.BLEExtensions
{
    public static class IBLEDeviceExtensions 
    {
        public static async Task<bool> WaitForState(this IBLEDevice device, BLEDeviceState state, CancellationToken cancellationToken = default(CancellationToken))
        {
            if (device == null)
            {
                return false;
            }

            TaskCompletionSource<bool> tcsState = new TaskCompletionSource<bool>();

            // Cancellation ends the wait with false rather than throwing. TrySetResult lets
            // whichever comes first, a state match or cancellation, decide the result.
            using (cancellationToken.Register(() => tcsState.TrySetResult(false)))
            {
                void setStateOnChange(IBLEDevice d)
                {
                    if (d?.State == state)
                    {
                        tcsState.TrySetResult(true);
                    }
                }

                using (WeakEventHandler.Register<DeviceStateChanged>(h => device.OnDeviceStateChanged += h, h => device.OnDeviceStateChanged -= h, setStateOnChange))
                {
                    // The check runs after subscribing, so a device already in the target state
                    // returns at once, and a change between subscription and check cannot be
                    // missed.
                    setStateOnChange(device);
                    return await tcsState.Task;
                }
            }
        }

        public static async Task<IBLEService> DiscoverService(this IBLEDevice device, Guid serviceUUID)
        {
            if (device == null)
            {
                return null;
            }

            // Asks for just this UUID and takes the first match, or null when there is none.
            return (await device.DiscoverServices(new List<Guid> { serviceUUID })).FirstOrDefault();
        }
    }

    public static class IBLEServiceExtensions 
    {
        public static async Task<IBLECharacteristics> DiscoverCharacteristic(this IBLEService service, Guid characteristicsUUID)
        {
            if (service == null)
            {
                return null;
            }

            return (await service.DiscoverCharacteristics(new List<Guid> { characteristicsUUID })).FirstOrDefault();
        }

        /// <summary>
        /// This also works on a null service, because the extension call returns null for it. The
        /// status from Read is not checked; the result is whatever Data holds afterwards.
        /// </summary>
        public static async Task<byte[]> ReadBytes(this IBLEService service, Guid characteristicsGuid)
        {
            var characteristic = await service.DiscoverCharacteristic(characteristicsGuid);

            if (characteristic == null)
            {
                return null;
            }

            await characteristic.Read();
            return characteristic.Data;
        }


    }


}
