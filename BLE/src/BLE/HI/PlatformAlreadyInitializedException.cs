/*
 * Exception with the three usual constructors, each passing its message and inner exception
 * straight to Exception.
 */
using System;

namespace BLE.HI
{
    public class PlatformAlreadyInitializedException : Exception
    {
        public PlatformAlreadyInitializedException()
        {
        }

        public PlatformAlreadyInitializedException(string message) : base(message)
        {
        }

        public PlatformAlreadyInitializedException(string message, Exception innerException) : base(message, innerException)
        {
        }

    }
}
