/*
 * JSON-mapped stroke, transform, wave and timing parameters for the wind view; Value is
 * runtime-only.
 */
using Newtonsoft.Json;

namespace Gandalf.Views.SoundEnhancer
{
	public class WindModel : ISEModel
	{
		[JsonProperty("strokeWidth")]
		public float StrokeWidth { get; set; }

		[JsonProperty("strokeAlpha")]
		public float StrokeAlpha { get; set; }

		[JsonProperty("scale")]
		public float Scale { get; set; }

		[JsonProperty("rotation")]
		public float Rotation { get; set; }

		[JsonProperty("translateX")]
		public float TranslateX { get; set; }

		[JsonProperty("translateY")]
		public float TranslateY { get; set; }

		/// <summary>
		/// The JSON key "amplitude" is bound to the property Amplidute, so the key stays fixed if
		/// the property is renamed.
		/// </summary>
		[JsonProperty("amplitude")]
		public float Amplidute { get; set; }

		[JsonProperty("wave_horizontal")]
		public float WaveHorizontal { get; set; }

		[JsonProperty("wave_vertical")]
		public float WaveVertical { get; set; }

		[JsonProperty("wave_translate_count")]
		public float WaveTranslateCount { get; set; }

		[JsonProperty("translation_effect")]
		public float TranslationEffect { get; set; }

		[JsonProperty("time")]
		public float Time { get; set; }

		/// <summary>
		/// Skipped by the serializer, so it is never restored from the JSON.
		/// </summary>
		[JsonIgnore]
		public float Value { get; set; }
	}
}
