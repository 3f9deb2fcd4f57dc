/*
 * TSGFeatureDAO maps the JSON keys title, background, value and icon onto properties.
 * TSGAmplitudeDAO carries one amplitude step, filled by TSGAmplitudeViewModel.Create from a value
 * name.
 */
using Gandalf.Classes;
using Newtonsoft.Json;

namespace Gandalf.ViewModels.FineTuning.DAO
{

    public class TSGFeatureDAO
    {
        [JsonProperty("title")]
        public string TitleKey { get; set; }
        [JsonProperty("background")]
        public string Background { get; set; }
        [JsonProperty("value")]
        public string Value { get; set; }
        [JsonProperty("icon")]
        public string IconName { get; set; }

    }

    public class TSGAmplitudeDAO
    {
        public float Amplitude { get; set; }
        public string Value { get; set; }
        public StringsIds Title { get; set; }

    }
}
