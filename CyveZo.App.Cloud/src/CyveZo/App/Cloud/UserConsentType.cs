namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    enum UserConsentType
    {
        /// <summary>
        /// 0 means no answer, so a field left unset reads as not asked.
        /// </summary>
        NoAnswer = 0,
        Given = 1,
        Denied = 2
    }
}
