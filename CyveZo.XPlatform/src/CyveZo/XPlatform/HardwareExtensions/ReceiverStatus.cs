namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// The instrument's checks of the attached receiver against the fitted one; only meaningful
    /// while a receiver is attached.
    /// </summary>
    public class ReceiverStatus
    {
        public bool IsReceiverAttached { get; set; }

        public bool IsCRCValid { get; set; }

        public bool IsRomVersionSupported { get; set; }

        public bool IsSideChanged { get; set; }

        public bool IsPowerLevelChanged { get; set; }

        public bool IsReceiverTypeChanged { get; set; }
    }
}
