using System;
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
        /// The public key of the cloud's HSM, which signs the authentication packages of a remote
        /// fine tuning; the app sets it before checking a package.
        /// </summary>
        public static RsaKeyParameters RftSigningKey { get; set; }

        private const int RftHeaderSize = 8;
        private const int RftSignatureSize = 256;

        /// <summary>
        /// True when the initial authentication package of a remote fine tuning is signed by the
        /// HSM under <see cref="RftSigningKey"/>; without a key nothing verifies.
        /// </summary>
        public static bool VerifyRftInitialCommonPackageFromHsm(byte[] package)
        {
            return VerifyRftCommonPackageFromHsm(package);
        }

        /// <summary>
        /// The same check for the final authentication package.
        /// </summary>
        public static bool VerifyRftFinalCommonPackageFromHsm(byte[] package)
        {
            return VerifyRftCommonPackageFromHsm(package);
        }

        /// <summary>
        /// An authentication package is a header (8 bytes), an RSA-2048 signature (256 bytes) and
        /// its data; the signature covers the header followed by the data.
        /// </summary>
        private static bool VerifyRftCommonPackageFromHsm(byte[] package)
        {
            if (package == null || package.Length <= RftHeaderSize + RftSignatureSize)
            {
                return false;
            }
            var signed = new byte[package.Length - RftSignatureSize];
            Array.Copy(package, signed, RftHeaderSize);
            Array.Copy(package, RftHeaderSize + RftSignatureSize, signed, RftHeaderSize, package.Length - RftHeaderSize - RftSignatureSize);
            var signature = new byte[RftSignatureSize];
            Array.Copy(package, RftHeaderSize, signature, 0, RftSignatureSize);
            return VerifySignature(RftSigningKey, signed, signature);
        }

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
