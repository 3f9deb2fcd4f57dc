namespace CyveZo.XPlatform.HardwareExtensions
{
    public class ReceiverParseResult
    {
        /// <summary>
        /// The receiver attached now.
        /// </summary>
        public EPAFitmapChannelData CurrentReceiverData { get; set; }

        /// <summary>
        /// The receiver the instrument was fitted with.
        /// </summary>
        public EPAFitmapChannelData FittedReceiverData { get; set; }

        /// <summary>
        /// What the instrument says of the attached receiver.
        /// </summary>
        public ReceiverStatus Status { get; set; }
    }
}
