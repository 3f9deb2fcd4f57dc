namespace BLE
{
    /// <summary>
    /// Which advertisement a package came from: the legacy one, the extended one, or both. The
    /// upper-case names are the ones the accessory parser uses.
    /// </summary>
    public enum PackageType
    {
        Legacy,
        Extended,
        ALL,
        LEGACY = Legacy,
        EXTENDED = Extended,
    }
}
