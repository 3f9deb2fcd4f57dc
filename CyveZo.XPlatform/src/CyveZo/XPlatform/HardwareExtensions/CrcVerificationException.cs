using System;

namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// Data whose checksum does not match its content.
    /// </summary>
    public class CrcVerificationException : Exception
    {
        public CrcVerificationException(string message) : base(message)
        {
        }
    }
}
