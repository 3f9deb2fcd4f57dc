/*
 * One What's New entry read from JSON. JsonProperty on each private setter lets Newtonsoft.Json
 * fill the values, and MinimumOSVersionSupport stays string.Empty when the JSON omits it.
 */
using JsonProperty = Newtonsoft.Json.JsonPropertyAttribute;

namespace Gandalf.Features.WhatsNew.Data
{
    public class WhatsNewItemData
    {
        [JsonProperty]
        public string HeaderResource { get; private set; }

        [JsonProperty]
        public string BodyResource { get; private set; }

        [JsonProperty]
        public string Image { get; private set; }

        [JsonProperty]
        public string Movie { get; private set; }

        [JsonProperty]
        public string MinimumOSVersionSupport { get; private set; } = string.Empty;
    }
}
