/*
 * Converts gain information between the device property and the model's GainInfo, in both
 * directions. InstrumentProperties names both GNGainData and GNGainDataP6 for this pipe.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIGainDataPipe : HIPlatformInstrumentPipe<GNGainData>
    {
        #region Overrides

        public override string[] ModelProperties => new string[] { "GainInfo" };

        public override System.Type[] InstrumentProperties => new System.Type[] { typeof(GNGainData), typeof(GNGainDataP6) };

        public override void ValueChanged(GNGainData property, HearingInstrument instrument)
        {
            // The second argument false is passed with every value that comes from the device.
            instrument.SetGainInfo(property.GetGainInfo().ToModel(), false);
        }

        public override async Task ApplyValue(GNGainData property, HearingInstrument instrument)
        {
            var newValue = instrument.GainInfo.ToBLE();
            // Skips the write when the device's current value compares equal to the converted
            // model value.
            if (property.GetGainInfo() != newValue)
            {
                await property.SetGainInfo(newValue);
            }
        }
        #endregion
    }
}
