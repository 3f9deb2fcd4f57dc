using System.Security;

namespace Model
{
    /// <inheritdoc />
    public class RFTCertificateException : SecurityException
    {
        /// <inheritdoc />
        public RFTCertificateException() : base()
        {
        }

        /// <inheritdoc />
        public RFTCertificateException(string message) : base(message)
        {
        }
    }
}
