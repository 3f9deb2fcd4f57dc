/*
 * Synchronizes the model's Led setting with the device in both directions. The enum is cast to a
 * byte for writing, and the device byte is converted back to HearingInstrumentLed.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HILedPipe : HIPlatformInstrumentPipe<GNLed>
    {
        #region Overrides
        public override string[] ModelProperties => new string[] { "Led" };

        public override async Task ApplyValue(GNLed property, HearingInstrument instrument)
        {
            await property.SetLed((byte)instrument.Led);
        }

        public override void ValueChanged(GNLed property, HearingInstrument instrument)
        {
            var propertyValue = property.GetLed();
            // A value that HearingInstrumentLed does not define is ignored, so the model keeps its
            // previous Led.
            if (Enum.IsDefined(typeof(HearingInstrumentLed), propertyValue ))
            {
                instrument.Led = (HearingInstrumentLed)Enum.ToObject(typeof(HearingInstrumentLed), propertyValue);
            }
        }
        #endregion
    }
}
