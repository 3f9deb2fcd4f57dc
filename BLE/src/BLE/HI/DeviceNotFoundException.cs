/*
 * Exception that carries the IBLEDevice it was constructed with, exposed read-only through Device.
 * No message is passed to the base class.
 */
using System;

namespace BLE.HI
{
    public class DeviceNotFoundException : System.Exception
    {
        private IBLEDevice device;
        public IBLEDevice Device
        {
            get
            {
                return device;
            }
        }

        public DeviceNotFoundException(IBLEDevice device)
        {
            this.device = device;
        }
    }
}
