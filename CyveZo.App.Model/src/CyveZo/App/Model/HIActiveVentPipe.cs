/*
 * Carries the instrument's ActiveVent setting to and from a GNActiveVent property: ApplyValue
 * writes it converted to a byte, and ValueChanged copies the value read back only when it names a
 * defined ActiveVentState.
 */
using CyveZo.App.HI.GN;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public enum ActiveVentState
    {
        VentClosed = 0,
        VentOpen = 1
    }

    public class HIActiveVentPipe : HIPlatformInstrumentPipe<GNActiveVent>
    {        
        public override string[] ModelProperties { get { return new string[] { "ActiveVent" }; } }

        public override Task ApplyValue(GNActiveVent property, HearingInstrument instrument)
        {
            return property.SetActiveVent(Convert.ToByte(instrument.ActiveVent));
        }

        public override void ValueChanged(GNActiveVent property, HearingInstrument instrument)
        {
            var value = property.GetActiveVent();
            // Any other value, such as 2, leaves instrument.ActiveVent as it was.
            if (Enum.IsDefined(typeof(ActiveVentState), value))
            {
                instrument.ActiveVent = (ActiveVentState)Enum.ToObject(typeof(ActiveVentState), value);
            }
        }
    }
}
