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
    }
}
