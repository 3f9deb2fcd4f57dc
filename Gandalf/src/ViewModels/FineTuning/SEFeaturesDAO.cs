/*
 * Data shapes that Newtonsoft.Json fills from a JSON feature catalogue: a root list of features,
 * each with name keys and a list of values, and each value with a display key and value-name
 * strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Gandalf.ViewModels.FineTuning
{
    public class SEFeatureDAO
    {
        [JsonProperty("featureNameKey")] public string FeatureNameKey;
        [JsonProperty("featureName")] public string FeatureName;
        [JsonProperty("values")] public List<SEFeatureValueDAO> Values { get; set; } = new List<SEFeatureValueDAO>();
    }

    public class SEFeaturesDAO
    {
        [JsonProperty("features")] public List<SEFeatureDAO> Features { get; set; } = new List<SEFeatureDAO>();
    }

    public class SEFeatureValueDAO
    {
        [JsonProperty("displayNameKey")] public string DisplayNameKey{ get; set; }
        /// <summary>
        /// SEViewModel treats the first string here as the identity of the value, so each catalogue
        /// value needs at least one entry.
        /// </summary>
        [JsonProperty("values")] public List<string> ValueKeys = new List<string>();
    }
}
