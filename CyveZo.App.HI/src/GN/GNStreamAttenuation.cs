/*
 * Exposes the inherited attenuation getter and setter for the stream, with no logging or extra
 * checks.
 */
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNStreamAttenuation : AttenuationProperty
    {
        public byte GetStreamAttenuation()
        {
            return GetAttenuation();
        }

        public async Task SetStreamAttenuation(byte attenuation)
        {
            await SetAttenuation(attenuation);
        }
    }
}
