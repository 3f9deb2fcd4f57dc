/*
 * Syncs the selected program's standard features both ways: device data replaces that Program's
 * features, and a CurrentFeatureValuesChanged model change writes the program's BLE form to the
 * device.
 */
using CyveZo.App.Common.Logging;
using CyveZo.App.HI.GN;
using CyveZo.App.HI.Platform;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIStandardFeaturePipe : HIPlatformInstrumentPipe<GNStdFeatures>
    {
        static readonly ILogger logger = LogProvider.LogManager.GetLogger<HIStandardFeaturePipe>();

        public override string[] ModelProperties => new string[] { "CurrentFeatureValuesChanged" };

        public override async Task ApplyValue(GNStdFeatures property, HearingInstrument instrument)
        {
            // The as-cast yields null when SelectedProgram is not a Program; the next line then
            // throws, and InvokeApplyValue logs it.
            var program = instrument.SelectedProgram as Program;
            await property.SetStdFeatures(program.StandardFeatures.StandardFeaturesBLE);
        }

        public override void ValueChanged(GNStdFeatures property, HearingInstrument instrument)
        {
            (instrument.SelectedProgram as Program).SetStandardFeatures(((PlatformProperty)property).Data);
        }
    }
}
