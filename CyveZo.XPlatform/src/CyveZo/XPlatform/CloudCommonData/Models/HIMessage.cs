namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A message for a hearing instrument.
    /// </summary>
    public class HIMessage
    {
        public string MessageID { get; set; }
    }
}
