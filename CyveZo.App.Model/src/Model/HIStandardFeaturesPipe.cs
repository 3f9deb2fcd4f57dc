/*
 * Pipe that copies the instrument's standard feature sets into its programs. It declares no model
 * properties, and ApplyValue writes nothing back.
 */
using System.Threading.Tasks;
using BLE.HI;
using BLE.HI.GN;

namespace Model
{
    /// <inheritdoc />
    public class HIStandardFeaturesPipe : HIPlatformInstrumentPipe<GNAllStdFeatures>
    {
        /// <inheritdoc />
        public override string[] ModelProperties => new string[0];

        /// <inheritdoc />
        public override Task ApplyValue(GNAllStdFeatures property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        /// <inheritdoc />
        public override void ValueChanged(GNAllStdFeatures property, HearingInstrument instrument)
        {
            var list = property.GetAllStdFeatures();
            var index = 0;
            // Feature set n goes to AllPrograms[n], so AllPrograms must have at least as many
            // entries as the list. Each of those entries must be a Program, because the as cast
            // yields null otherwise.
            foreach (var stdFeatures in list)
            {
                (instrument.AllPrograms[index++] as Program).SetStandardFeatures(new StandardFeatures(stdFeatures));
            }
        }
    }
}
