namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// One piece of a firmware image and where it goes.
    /// </summary>
    public class FirmwareChunkData
    {
        public uint DestinationAddress { get; set; }

        public byte[] Data { get; set; }

        public int ChunkDataLength => Data?.Length ?? 0;
    }
}
