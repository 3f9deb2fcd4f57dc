/*
 * Defines the exceptions for device-level failures. A base type carries the IBLEDevice involved,
 * and three subtypes (disconnected, read and write) only forward the standard message and
 * inner-exception constructor forms.
 */
using System;

namespace BLE
{
    /// <summary>
    /// Catching this type also catches all three subtypes, and Device tells the handler which
    /// device failed.
    /// </summary>
    public class BLEDeviceException : Exception
    {
        /// <summary>
        /// Only the constructors or code in this assembly can set it, so it normally names the
        /// device given when the exception was thrown.
        /// </summary>
        public IBLEDevice Device { get; internal set; }

        public BLEDeviceException(IBLEDevice device)
        {
            Device = device;
        }

        public BLEDeviceException(IBLEDevice device, string message) : base(message)
        {
            Device = device;
        }

        public BLEDeviceException(IBLEDevice device, string message, Exception innerException) : base(message, innerException)
        {
            Device = device;
        }
    }

    /// <summary>
    /// Separate subtypes let callers tell a lost connection apart from a failed read or write
    /// without parsing the message text.
    /// </summary>
    public class BLEDeviceDisconnectedException : BLEDeviceException
    {
        public BLEDeviceDisconnectedException(IBLEDevice device) : base(device)
        {
        }

        public BLEDeviceDisconnectedException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public BLEDeviceDisconnectedException(IBLEDevice device, string message, Exception innerException) : base(device, message, innerException)
        {
        }
    }

    public class BLEDeviceReadException : BLEDeviceException
    {
        public BLEDeviceReadException(IBLEDevice device) : base(device)
        {
        }

        public BLEDeviceReadException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public BLEDeviceReadException(IBLEDevice device, string message, Exception innerException) : base(device, message, innerException)
        {
        }
    }

    public class BLEDeviceWriteException : BLEDeviceException
    {
        public BLEDeviceWriteException(IBLEDevice device) : base(device)
        {
        }

        public BLEDeviceWriteException(IBLEDevice device, string message) : base(device, message)
        {
        }

        public BLEDeviceWriteException(IBLEDevice device, string message, Exception innerException) : base(device, message, innerException)
        {
        }
    }
}
