namespace CyveZo.XPlatform.CloudCommonData.ModelData
{
    /// <summary>
    /// State of a live assistance session.
    /// </summary>
    public class TeleAudiologySessionStatus
    {
    }
}
