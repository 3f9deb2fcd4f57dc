namespace CyveZo.XPlatform.HardwareExtensions
{
    /// <summary>
    /// The kind of receiver attached to a receiver-in-ear instrument.
    /// </summary>
    public enum ReceiverType
    {
        Unknown = 0,
        AVReceiver = 1
    }
}
