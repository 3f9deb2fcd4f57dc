using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// Describes one payload of a package: its container, its type (the value of the package's
    /// RemotePackageDataType enum) and the instrument it belongs to.
    /// </summary>
    public class PayloadAssignment
    {
        public int ContainerIndex { get; set; }

        public int PayLoadType { get; set; }

        /// <summary>The payload's other fields (instrument, side, versions…).</summary>
        [JsonExtensionData]
        internal IDictionary<string, JToken> Details { get; set; }
    }
}
