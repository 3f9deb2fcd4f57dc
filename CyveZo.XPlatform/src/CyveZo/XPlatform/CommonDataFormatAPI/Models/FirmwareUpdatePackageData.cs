using System;
using System.IO;
using CyveZo.XPlatform.Helpers;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// A firmware update as the cloud delivers it: the image and a signature (Base64) over it.
    /// </summary>
    public class FirmwareUpdatePackageData
    {
        public FirmwareUpdateData FirmwareData { get; set; }

        public string Signature { get; set; }

        /// <summary>
        /// True when the package carries a certificate that reads as Base64 and is not empty. The
        /// certificate is trusted only through the signature that <see cref="IsRFUPackageDataValid"/>
        /// checks, which covers it.
        /// </summary>
        public bool IsPackageCertificateValid()
        {
            try
            {
                return FirmwareData != null && FirmwareData.GetFirmwareCertificateRawData().Length > 0;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// True only for a complete image whose signature verifies under
        /// <see cref="EncryptDecrptHelpers.RfuSigningKey"/>. The signed bytes are the certificate,
        /// then each chunk's address (4 bytes, little-endian) and data, in order.
        /// </summary>
        public bool IsRFUPackageDataValid()
        {
            if (FirmwareData?.FirmwareCertificate == null || FirmwareData.FirmwareChunks == null
                || FirmwareData.FirmwareChunks.Count == 0 || string.IsNullOrEmpty(Signature))
            {
                return false;
            }
            try
            {
                var signed = new MemoryStream();
                byte[] certificate = FirmwareData.FirmwareCertificate.GetBytesFromBase64EncodedString();
                signed.Write(certificate, 0, certificate.Length);
                foreach (FirmwareChunkData chunk in FirmwareData.FirmwareChunks)
                {
                    signed.Write(BitConverter.GetBytes(chunk.DestinationAddress), 0, 4);
                    signed.Write(chunk.Data ?? new byte[0], 0, chunk.Data?.Length ?? 0);
                }
                return EncryptDecrptHelpers.VerifySignature(EncryptDecrptHelpers.RfuSigningKey, signed.ToArray(),
                    Signature.GetBytesFromBase64EncodedString());
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
