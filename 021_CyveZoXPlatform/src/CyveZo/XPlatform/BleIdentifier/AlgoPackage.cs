namespace CyveZo.XPlatform.BleIdentifier
{
    /// <summary>
    /// The chip and algorithm family of a hearing instrument.
    /// </summary>
    public enum AlgoPackage
    {
        Unknown,
        CSR_Palpatine,
        QCC_Dooku_1,
        QCC_Dooku_2
    }
}
