namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Messages for the patient's hearing instruments.
    /// </summary>
    public class HIMessageCollection
    {
    }
}
