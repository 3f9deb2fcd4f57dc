namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Kind of hearing instrument message asked for.
    /// </summary>
    public enum HIMessageType
    {
    }
}
