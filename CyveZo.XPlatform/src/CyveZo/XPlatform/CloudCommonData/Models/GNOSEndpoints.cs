using System;
using System.Collections.Generic;

namespace CyveZo.XPlatform.CloudCommonData.Models
{
    /// <summary>
    /// The service endpoints the discovery service gives for a country or an instrument.
    /// </summary>
    public class GNOSEndpoints
    {
        public string CountryCode { get; set; }

        public string Environment { get; set; }

        public DateTimeOffset? ValidUntil { get; set; }

        public List<ServiceEndpoint> ServiceEndpoints { get; set; }
    }
}
