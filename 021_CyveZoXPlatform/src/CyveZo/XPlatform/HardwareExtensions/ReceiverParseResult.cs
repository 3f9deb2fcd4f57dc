namespace CyveZo.XPlatform.HardwareExtensions
{
    public class ReceiverParseResult
    {
        /// <summary>
        /// The receiver attached now.
        /// </summary>
        public EPAFitmapChannelData CurrentReceiverData { get; set; }
    }
}
