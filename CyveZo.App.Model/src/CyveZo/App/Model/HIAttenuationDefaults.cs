/*
 * Copies the instrument's default microphone and streamer attenuation into the model whenever the
 * device property changes. Nothing is written back: ApplyValue returns an already completed task
 * and no model property names are listed.
 */
using CyveZo.App.Common.Extensions;
using CyveZo.App.HI.GN;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
    public class HIAttenuationDefaults : HIPlatformInstrumentPipe<GNAttenuationDefaults>
    {
        #region Overrides
        public override string[] ModelProperties => new string[] { };

        public override Task ApplyValue(GNAttenuationDefaults property, HearingInstrument instrument)
        {
            return Task.FromResult<object>(null);
        }

        public override void ValueChanged(GNAttenuationDefaults property, HearingInstrument instrument)
        {
            // An attenuation of 0 counts as muted. A reading of 0 becomes Volume(0, true) and a
            // reading of 5 becomes Volume(5, false).
            instrument.DefaultMicrophoneVolume = new Volume(property.GetDefaultMicrophoneAttenuation(), property.GetDefaultMicrophoneAttenuation() == 0);
            instrument.DefaultDeviceVolume = new Volume(property.GetDefaultStreamerAttenuation(), property.GetDefaultStreamerAttenuation() == 0);
        }

        #endregion
    }
}
