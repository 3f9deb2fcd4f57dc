/*
 * BLEDeviceException raised when a queued SafeOperation gets no result within its 20-second wait;
 * the constructors pass through to the base.
 */
using Common.Logging;
using System;

namespace BLE.HI
{
    public class TimeoutBLEException : BLEDeviceException
    {

        public TimeoutBLEException(IBLEDevice device) : base(device)
        {
        }

        public TimeoutBLEException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public TimeoutBLEException(IBLEDevice device, string message, Exception innerException) : base(device, message, innerException)
        {
        }
    }
}
