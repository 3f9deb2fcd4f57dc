/*
 * JSON-mapped shape, angle, alpha, stroke and timing parameters for the speech view. Value and
 * HasAutomatic are runtime-only and skipped by the serializer.
 */
using Newtonsoft.Json;

namespace Gandalf.Views.SoundEnhancer
{
    public class SpeechModel : ISEModel
	{
		[JsonProperty("innerradius")]
		public float InnerRadius { get; set; }

		[JsonProperty("outerradius")]
		public float OuterRadius { get; set; }

		[JsonProperty("minangle")]
		public float MinAngle { get; set; }

		[JsonProperty("maxangle")]
		public float MaxAngle { get; set; }

		[JsonProperty("time")]
		public float Time { get; set; }

		[JsonProperty("backgroundalpha")]
		public float BackgroundAlpha { get; set; }

		[JsonProperty("foregroundalpha")]
		public float ForegroundAlpha { get; set; }

		[JsonProperty("radius")]
		public float Radius { get; set; }

		/// <summary>
		/// Keys keep their own casing, mixing lower-case names with camel-case ones such as
		/// "centerY" and "strokeEdgeWidth". Renaming a property therefore does not change the JSON
		/// key it maps to.
		/// </summary>
		[JsonProperty("centerY")]
		public float CenterY { get; set; }

		[JsonProperty("strokewidth")]
		public float StrokeWidth { get; set; }

		[JsonProperty("strokealpha")]
		public float StrokeAlpha { get; set; }

		[JsonProperty("strokeEdgeWidth")]
	    public float StrokeEdgeWidth { get; set; }

		[JsonProperty("strokeEdgeAlpha")]
		public float StrokeEdgeAlpha { get; set; }

		[JsonProperty("soundcenter")]
		public float SoundCenter { get; set; }

		[JsonIgnore]
		public float Value { get; set; }

		[JsonIgnore]
		public bool HasAutomatic { get; set; }
	}
}
