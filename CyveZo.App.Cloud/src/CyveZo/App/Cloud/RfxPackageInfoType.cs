namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public enum RfxPackageInfoType
    {
        /// <summary>
        /// Undefined is -1, so the default value 0 is RFTDispenser, not Undefined.
        /// </summary>
        Undefined = -1,
        RFTDispenser = 0,
        RFTRestore,
        RFTUpdate,
        RFTSettings
    }
}
