namespace CyveZo.XPlatform.CloudCommonData
{
    /// <summary>
    /// The patient's experience with hearing instruments.
    /// </summary>
    public enum ExperienceLevels
    {
    }
}
