/*
 * BLEDeviceException subtype whose three constructors pass device, message and inner exception to
 * the base unchanged; it adds no state of its own.
 */
using CyveZo.App.BLE;
using System;

namespace CyveZo.App.HI
{
    public class HIUnsupportedException : BLEDeviceException
    {
        public HIUnsupportedException(IBLEDevice device) : base(device)
        {
        }

        public HIUnsupportedException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public HIUnsupportedException(IBLEDevice device, string message, Exception innerException) : base(device, message, innerException)
        {
        }
    }
}
