namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The battery a product takes; Rechargeable is the built-in size 45 cell.
    /// </summary>
    public enum BatterySize
    {
        Unknown,
        Size675,
        Size312,
        Size13,
        Size10A,
        Rechargeable
    }
}
