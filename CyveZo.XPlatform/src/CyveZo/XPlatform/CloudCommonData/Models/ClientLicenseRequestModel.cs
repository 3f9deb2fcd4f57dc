namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// Asks the cloud for a client licence; each kind of client names itself.
    /// </summary>
    public class ClientLicenseRequestModel
    {
        public virtual ClientID ClientID { get; set; }
    }
}
