using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;

namespace CyveZo.XPlatform.Helpers
{
    /// <summary>
    /// Signature checks of packages that come from the cloud.
    /// </summary>
    public static class EncryptDecrptHelpers
    {
        /// <summary>
        /// The public key that firmware update packages are signed with; the app sets it before
        /// checking a package.
        /// </summary>
        public static RsaKeyParameters RfuSigningKey { get; set; }

        /// <summary>
        /// True when signature is a SHA-256 RSA signature of data under the key. Without a key or
        /// a signature nothing verifies.
        /// </summary>
        public static bool VerifySignature(RsaKeyParameters key, byte[] data, byte[] signature)
        {
            if (key == null || data == null || signature == null)
            {
                return false;
            }
            var signer = SignerUtilities.GetSigner("SHA256withRSA");
            signer.Init(false, key);
            signer.BlockUpdate(data, 0, data.Length);
            return signer.VerifySignature(signature);
        }
    }
}
