namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Whether a rating has been sent to the service, and how that went.
    /// </summary>
    public enum SubmitStateEnum
    {
        NotSubmitted,
        Submitted,
        SubmitError,
    }
}
