using System;

namespace Model
{
    /// <inheritdoc />
    public class RFTFittingBlockException : Exception
    {
        /// <inheritdoc />
        public RFTFittingBlockException() : base()
        {
        }

        /// <inheritdoc />
        public RFTFittingBlockException(string message) : base(message)
        {
        }
    }
}
