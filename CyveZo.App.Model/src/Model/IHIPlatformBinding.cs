/*
 * Declares the link between one hearing instrument and one platform: attaching pairs them, and
 * detaching undoes it, passing forget on.
 */
using BLE;
using BLE.HI;
using System.Threading.Tasks;

namespace Model
{
    public interface IHIPlatformBinding
    {
        IHearingInstrument HearingInstrument { get; }

        IHIPlatform HIPlatform { get; }

        Task AttachHearingInstrumentToHIPlatform(IHearingInstrument hearingInstrument, IHIPlatform hiPlatform,
            bool skipSecurityStatusCheck, TrustedBondInformation? trustedBondInformationParam = null);

        void DetachHearingInstrumentFromHIPlatform(bool forget);

        BLEAdvertisementPackage CreateBLEAdvertisementPackage();
    }
}
