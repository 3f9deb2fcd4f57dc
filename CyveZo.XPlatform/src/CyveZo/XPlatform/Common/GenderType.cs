namespace CyveZo.XPlatform.Common
{
    /// <summary>
    /// The patient's gender as the cloud keeps it.
    /// </summary>
    public enum GenderType
    {
        Unknown,
    }
}
