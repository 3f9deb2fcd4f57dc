/*
 * Carries the IBLEManager it concerns, along with the usual message and optional inner exception;
 * in two constructors the parameter named device holds that manager.
 */
using System;

namespace BLE
{
    public class BLEManagerException : Exception
    {
        public IBLEManager Manager { get; internal set; }

        public BLEManagerException(IBLEManager manager)
        {
            Manager = manager;
        }

        public BLEManagerException(IBLEManager device, string message) : base(message)
        {
            Manager = device;
        }

        public BLEManagerException(IBLEManager device, string message, Exception innerException) : base(message, innerException)
        {
            Manager = device;
        }
    }
}
