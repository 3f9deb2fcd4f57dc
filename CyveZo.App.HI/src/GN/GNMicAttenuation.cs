/*
 * Wraps the inherited attenuation getter and setter for the microphone, logging a trace line with
 * the device UUID before and after each change.
 */
using Common.Logging;
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNMicAttenuation : AttenuationProperty
    {
        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNMicAttenuation>();

        public byte GetMicrophoneAttenuation()
        {
            return GetAttenuation();
        }

        public async Task SetMicrophoneAttenuation(byte attenuation)
        {
            logger.Trace("Changing mic volume {0} on {1}", attenuation, this.platform.Device.UUID);
            await SetAttenuation(attenuation);
            // This line is reached only when SetAttenuation completes without throwing, so a
            // missing second trace line marks a failed change.
            logger.Trace("Changed mic volume {0} on {1}", attenuation, this.platform.Device.UUID);
        }
    }
}
