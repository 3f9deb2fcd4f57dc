/*
 * Takes the standard features of every program in one payload and assigns them to the instrument's
 * programs by position; this pipe only reads from the device.
 */
using System.Threading.Tasks;
using CyveZo.App.HI.GN;

namespace CyveZo.App.Model
{
    public class HIStandardFeaturesPipe : HIPlatformInstrumentPipe<GNAllStdFeatures>
    {
        public override string[] ModelProperties => new string[] {};

        public override Task ApplyValue(GNAllStdFeatures property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNAllStdFeatures property, HearingInstrument instrument)
        {
            var allFeatures = property.GetAllStdFeatures();
            // The nth feature set goes to AllPrograms[n]; extra entries raise an out-of-range
            // error, which InvokeValueChanged catches and logs.
            var index = 0;
            foreach (var features in allFeatures) {
                (instrument.AllPrograms[index++] as Program).SetStandardFeatures(new StandardFeatures(features));
            }
        }
    }
}
