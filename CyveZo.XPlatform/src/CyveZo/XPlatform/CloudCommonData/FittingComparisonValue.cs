namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// How a fitting compares with the one before; Empty until the patient says.
    /// </summary>
    public enum FittingComparisonValue
    {
        Empty,
        Worse,
        Equal,
        Better,
    }
}
