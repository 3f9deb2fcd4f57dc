namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// What the instrument reports about one receiver.
    /// </summary>
    public class EPAFitmapChannelData
    {
        public ReceiverType ReceiverType { get; set; }

        public uint SerialNumber { get; set; }
    }
}
