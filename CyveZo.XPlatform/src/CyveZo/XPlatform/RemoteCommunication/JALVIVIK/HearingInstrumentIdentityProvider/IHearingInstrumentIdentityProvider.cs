/*
 * Turns a Bluetooth device found in a scan into the identity reported to the fitting software.
 */
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace CyveZo.XPlatform.RemoteCommunication.JALVIVIK.HearingInstrumentIdentityProvider
{
    public interface IHearingInstrumentIdentityProvider
    {
        Task<HearingInstrumentIdentity> GetHearingInstrumentIdentity(IBleDevice device);
    }
}
