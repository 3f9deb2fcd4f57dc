namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public enum RFXType
    {
        /// <summary>
        /// Numbering starts at 1, so RFU is 2.
        /// </summary>
        RFT = 1,
        RFU
    }
}
