/*
 * Reboot error type; because it derives from TimeoutException, timeout handlers also catch it.
 */
using System;

namespace CyveZo.App.Model
{
    public class RFTRebootHIException : TimeoutException
    {
        public RFTRebootHIException()
        {
        }

        public RFTRebootHIException(string message) : base(message)
        {
        }
    }
}
