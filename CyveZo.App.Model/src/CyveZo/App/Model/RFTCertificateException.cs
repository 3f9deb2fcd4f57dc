/*
 * Certificate error type; because it derives from SecurityException, handlers for that type also
 * catch it.
 */
using System.Security;

namespace CyveZo.App.Model
{
    public class RFTCertificateException : SecurityException
    {
        public RFTCertificateException()
        {
        }

        public RFTCertificateException(string message) : base(message)
        {
        }
    }
}
