using System;

namespace Model
{
    /// <inheritdoc />
    public class RFTRebootHIException : TimeoutException
    {
        /// <inheritdoc />
        public RFTRebootHIException() : base()
        {
        }

        /// <inheritdoc />
        public RFTRebootHIException(string message) : base(message)
        {
        }
    }
}
