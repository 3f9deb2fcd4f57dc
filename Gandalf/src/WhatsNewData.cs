/*
 * Deserialized What's New content. JsonProperty lets JSON fill the private setters, and
 * WhatsNewItems defaults to an empty array when the JSON omits it.
 */
using Gandalf.Features.WhatsNew.Data;
using Newtonsoft.Json;

namespace Gandalf
{
    public class WhatsNewData
    {
        [JsonProperty]
        public bool ForceWhatsNew { get; private set; }

        [JsonProperty]
        public WhatsNewItemData[] WhatsNewItems { get; private set; } = new WhatsNewItemData[0];

        /// <summary>
        /// Overwritten from user settings by GetPersistedData after deserialization.
        /// </summary>
        public System.Collections.Generic.List<string> SavedVersions { get; set; }
    }
}
