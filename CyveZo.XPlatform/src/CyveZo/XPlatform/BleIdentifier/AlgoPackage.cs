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
        QCC_Dooku_2,
        P6 = CSR_Palpatine,
        D1 = QCC_Dooku_1,
        D2 = QCC_Dooku_2,
        TP6_CD
    }
}
