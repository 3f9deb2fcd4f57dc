/*
 * BLEDeviceException that SafeOperation.Cancel raises when a queued write is dropped because a
 * newer write to the same UUID arrived.
 */
using Common.Logging;
using System;

namespace BLE.HI
{
    public class BLEDeviceOperationCanceledException : BLEDeviceException
    {

        public BLEDeviceOperationCanceledException(IBLEDevice device) : base(device)
        {
        }

        public BLEDeviceOperationCanceledException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public BLEDeviceOperationCanceledException(IBLEDevice device, string message, Exception innerException) : base(device, message, innerException)
        {
        }
    }
}
