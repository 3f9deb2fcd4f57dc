/*
 * Synchronizes the model's Melody setting with the device in both directions. The enum is sent to
 * the device as a byte, and device values are mapped back to HearingInstrumentMelody.
 */
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIMelodyPipe : HIPlatformInstrumentPipe<GNMelody>
    {
        #region Overrides
        public override string[] ModelProperties => new string[] { "Melody" };

        public override async Task ApplyValue(GNMelody property, HearingInstrument instrument)
        {
            await property.SetMelody((byte)instrument.Melody);
        }

        public override void ValueChanged(GNMelody property, HearingInstrument instrument)
        {
            var propertyValue = property.GetMelody();
            // A device value that HearingInstrumentMelody does not define is dropped, and the
            // model's previous Melody stays in place.
            if (Enum.IsDefined(typeof(HearingInstrumentMelody), propertyValue))
            {
                instrument.Melody = (HearingInstrumentMelody)Enum.ToObject(typeof(HearingInstrumentMelody), propertyValue);
            }
        }
        #endregion
    }
}
