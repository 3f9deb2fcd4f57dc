namespace Cloud
{
    /// <summary>
    /// HIPPA compliance
    /// <para> Cloud manager should be decommissioned </para>
    /// </summary>
    public enum MessageSide
    {
        /// <summary>
        /// Both is for a list that applies to the two instruments together.
        /// </summary>
        Right,
        Left,
        Both
    }
}
