/*
 * Moves LastFittedId between the model and the device in both directions. ApplyValue writes the
 * raw bytes, and ValueChanged reads the value back through GetLastFittedID.
 */
using CyveZo.App.Accessory;
using CyveZo.App.HI;
using CyveZo.App.HI.GN;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HILastFittedIDPipe : HIPlatformInstrumentPipe<GNLastFittedID>
    {
        #region Overrides

        public override string[] ModelProperties => new string[] { "LastFittedId" };

        public override async Task ApplyValue(GNLastFittedID property, HearingInstrument instrument)
        {
            // BitConverter.GetBytes lays out the bytes in the running machine's byte order.
            await property.Write(BitConverter.GetBytes(instrument.LastFittedId));
        }

        public override void ValueChanged(GNLastFittedID property, HearingInstrument instrument)
        {
            instrument.LastFittedId = property.GetLastFittedID();
        }
        #endregion
    }
}
