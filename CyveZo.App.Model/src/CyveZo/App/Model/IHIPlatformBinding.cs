/*
 * Binds one hearing instrument to an HI platform. Attaching takes both, can skip the security
 * status check and accepts an optional trusted bond. Detaching can also forget the instrument, and
 * the binding can build a BLE advertisement package.
 */
using CyveZo.App.HI;
using CyveZo.App.BLE;
using System.Threading.Tasks;

namespace CyveZo.App.Model
{
	public interface IHIPlatformBinding
	{
        IHearingInstrument HearingInstrument { get; }

        IHIPlatform HIPlatform { get; }

        Task AttachHearingInstrumentToHIPlatform(
            IHearingInstrument hearingInstrument, 
            IHIPlatform hiPlatform,
            bool skipSecurityStatusCheck,
            TrustedBondInformation? trustedBondInformationParam = null);

        void DetachHearingInstrumentFromHIPlatform(bool forget);

        HIAdvertisementPackage CreateHearingInstrumentBLEAdvertisementPackage();
    }
}
