using System;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// One named service endpoint; DeprecationDate is null while it is not to be retired.
    /// </summary>
    public class ServiceEndpoint
    {
        public string EndpointName { get; set; }

        public string EndpointUrl { get; set; }

        public DateTimeOffset? DeprecationDate { get; set; }
    }
}
