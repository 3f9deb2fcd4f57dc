namespace CyveZo.App.Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public enum RSRStatus
    {
        /// <summary>
        /// Undefined is 0, which is the default value of this enum.
        /// </summary>
        Undefined,
        Closed,
        Failed,
        Sent
    }
}
