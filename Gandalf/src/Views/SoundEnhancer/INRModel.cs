/*
 * JSON-mapped spacing, randomness, center and dot settings. Value passes through to
 * DotModel.AlivePoint, which the dot model marks JsonIgnore.
 */
using Newtonsoft.Json;

namespace Gandalf.Views.SoundEnhancer
{
    public class INRModel : ISEModel
    {
        [JsonProperty("spacingh")]
        public float SpacingHorizontal { get; set; }

        [JsonProperty("spacingv")]
        public float SpacingVertical { get; set; }

        [JsonProperty("randomh")]
        public float RandomHorizontal { get; set; }

        [JsonProperty("randomv")]
        public float RandomVertical { get; set; }

        [JsonProperty("cx")]
        public float CenterX { get; set; }

        [JsonProperty("cy")]
        public float CenterY { get; set; }

        [JsonProperty("dots")]
        public NoiseDotModel DotModel { get; set; }

        /// <summary>
        /// DotModel must be set, for example by deserializing "dots", before Value is read or
        /// written.
        /// </summary>
        public float Value
        {
            get
            {
                return DotModel.AlivePoint;
            }
            set
            {
                DotModel.AlivePoint = value;
            }
        }
    }
}
