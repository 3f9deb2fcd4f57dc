namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Release notes of a firmware update.
    /// </summary>
    public class RFUReleaseNotesDataModel
    {
    }
}
