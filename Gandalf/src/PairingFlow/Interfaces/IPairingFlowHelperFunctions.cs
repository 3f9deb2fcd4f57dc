/*
 * Answers pairing-flow questions: whether a trusted bond or scanning is required, and whether
 * instruments are paired at OS level or listed in MFi settings. It also gives async checks, counts
 * and names for connected MFi devices.
 */
using System.Threading.Tasks;

namespace Gandalf.PairingFlow.Interfaces
{
    public interface IPairingFlowHelperFunctions
    {
        bool TrustedBondRequired { get; }

        bool UseScanForDiscovery { get; }

        bool AnyHearingInstrumentsPairedAtOSLevel { get; }

        bool AnyHearingAidsInMFiSettings { get; }

        Task<bool> AllMFiDevicesAreConnectedAsync();

        Task<int> CountMFiDevicesConnectedAsync();

        Task<string> MFiDeviceNameAsync();

        bool IsOsSupportingLeAudioCSIP { get; }
        
        void RestartSuggestedAppRejectedSetting();
    }
}
