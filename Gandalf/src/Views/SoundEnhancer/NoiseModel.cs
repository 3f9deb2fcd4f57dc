/*
 * JSON-mapped parameters for the noise view. NoiseDotModel holds per-dot radius, echo and timing
 * settings, and NoiseModel adds spacing, randomness, a center and a nested dot model. Members
 * marked JsonIgnore are runtime state that is neither read from nor written to JSON.
 */
using Newtonsoft.Json;

namespace Gandalf.Views.SoundEnhancer
{
    public class NoiseDotModel
    {
        [JsonIgnore]
        public float AlivePoint { get; set; }

        [JsonProperty("damp")]
        public bool Damp { get; set; }

        [JsonProperty("radius")]
        public float Radius { get; set; }

        [JsonProperty("radiusrandom")]
        public float RadiusRandom { get; set; }

        [JsonProperty("startradius")]
        public float StartRadius { get; set; }

        [JsonProperty("endradius")]  
        public float EndRadius { get; set; }

        [JsonProperty("echo")]
        public int Echo { get; set; }

        [JsonProperty("time")]
        public float Time { get; set; }

        [JsonIgnore]
        public float Factor { get; set; }
    }

    public class NoiseModel : ISEModel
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

        [JsonIgnore]
        public bool HasAutomatic { get; set; }

        [JsonIgnore]
        public int ValueCount { get; set; }

        /// <summary>
        /// Passes through to DotModel.AlivePoint, so DotModel must be set, for example from "dots",
        /// before Value is used. Two models sharing one dot model share one value.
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
