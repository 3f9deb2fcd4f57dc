using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CyveZo.XPlatform.CommonDataFormatAPI.Models
{
    /// <summary>
    /// The content of one payload of a package.
    /// </summary>
    public class PayloadData
    {
        public int ContainerIndex { get; set; }

        public string RawData { get; set; }

        /// <summary>What travels with the content, such as the RFT authentication packages.</summary>
        [JsonExtensionData]
        internal IDictionary<string, JToken> Details { get; set; }
    }
}
