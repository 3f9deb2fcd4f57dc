using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// A firmware image: its certificate (Base64) and its chunks.
    /// </summary>
    public class FirmwareUpdateData
    {
        public string FirmwareCertificate { get; set; }

        public List<FirmwareChunkData> FirmwareChunks { get; set; } = new List<FirmwareChunkData>();

        /// <summary>
        /// The certificate bytes; empty when there is no certificate.
        /// </summary>
        public byte[] GetFirmwareCertificateRawData()
        {
            return string.IsNullOrEmpty(FirmwareCertificate) ? new byte[0] : Convert.FromBase64String(FirmwareCertificate);
        }
    }
}
