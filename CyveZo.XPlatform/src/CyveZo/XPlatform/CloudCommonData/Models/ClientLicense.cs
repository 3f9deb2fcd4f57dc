using CyveZo.XPlatform.CloudCommonData;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// A client licence; sent back with IsRenewal set to renew it.
    /// </summary>
    public class ClientLicense
    {
        public string License { get; set; }

        public bool IsRenewal { get; set; }

        public ClientID ClientID { get; set; }
    }
}
