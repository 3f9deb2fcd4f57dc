/*
 * Keeps the selected program's standard features in step with the device. Device changes reach the
 * selected program as raw bytes. Model changes, routed by the CurrentFeatureValuesChanged name,
 * write the program's feature block only when it differs from the device's entry for its active
 * program.
 */
using System.Threading.Tasks;
using BLE.HI;
using Common.Logging;
using BLE.HI.GN;

namespace Model
{
	public class HIStandardFeaturePipe : HIPlatformInstrumentPipe<GNStdFeatures>
	{
		static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIStandardFeaturePipe>();

		public override string[] ModelProperties =>
			new[] { nameof(IAdvancedFeatures.CurrentFeatureValuesChanged ) };

		public override async Task ApplyValue(GNStdFeatures property, HearingInstrument instrument)
		{
			var program = instrument.GetSelectedProgram() as Program;
			var currentStandardFeatures = await GetCurrentSetOfStandardFeatures(property);
			var newStandardFeatures = program.StandardFeatures.StandardFeaturesBLE;
			// Example: with the device on program index 3 and only 3 entries in the array, the
			// current value is null and the write goes ahead.
			if (!currentStandardFeatures.HasValue || currentStandardFeatures.Value != newStandardFeatures)
			{
				await property.SetStdFeatures(program.StandardFeatures.StandardFeaturesBLE);
			}
			else
			{
				logger.Info("Skip settings standard features");
			}
		}

		/// <summary>
		/// Looks the active program up in the all-features array, read fresh (the cached copy is
		/// that of the last fitting); null when its index is past the end.
		/// </summary>
		private async Task<StandardFeaturesBLE?> GetCurrentSetOfStandardFeatures(GNStdFeatures property)
		{
			var platform = property.Platform;
			var currentProgram = await platform.Get<GNCurrentActiveProgram>();
			var allStdFeatures = await platform.Get<GNAllStdFeatures>();
			await allStdFeatures.Read();
			// The device's active program, not the model's selection, picks the entry.
			var idx = currentProgram.GetCurrentActiveProgram();
			var array = allStdFeatures.GetAllStdFeatures();
			return idx < array.Length ? array[idx] : null;
		}

		public override void ValueChanged(GNStdFeatures property, HearingInstrument instrument)
		{
			var program = instrument.GetSelectedProgram() as Program;
			// Uses the model's selected program, not an index carried by the property.
			program.SetStandardFeatures(property.Data);
		}
	}
}
