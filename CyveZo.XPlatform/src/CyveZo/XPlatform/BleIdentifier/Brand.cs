namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The brand a device reports in three bits of its configuration byte; 0 when none is set.
    /// </summary>
    public enum Brand : byte
    {
        Unknown = 0,
    }
}
