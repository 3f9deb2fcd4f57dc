/*
 * Starts DFU scanning for a hearing instrument and returns the BLE device that was found. Scanning
 * can be stopped for one instrument or for all, and the cancellation token is optional.
 */
using BLE;
using System.Threading;
using System.Threading.Tasks;

namespace Model.Managers.DFUScanningManager
{
    public interface IDfuScanningManager
    {
        void StopAllDfuScanning();

        void StopDfuScanning(IHearingInstrument hearingInstrument);

        Task<IBLEDevice> StartDfuScanning(IHearingInstrument hearingInstrument, CancellationToken cancellationToken = default);
    }
}
