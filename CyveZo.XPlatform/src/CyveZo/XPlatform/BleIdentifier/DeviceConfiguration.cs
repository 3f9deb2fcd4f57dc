namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The receiver power level and dome a device is calibrated for, as the second byte of its
    /// brand property reports it.
    /// </summary>
    public enum DeviceConfiguration : byte
    {
        NotSet = 0,
        HighClosed = 1,
        HighOpen = 2,
        NormalClosed = 3,
        NormalOpen = 4,
        LowClosed = 5,
        LowOpen = 6,
        ExtendedClosed = 7,
        ExtendedOpen = 8
    }
}
