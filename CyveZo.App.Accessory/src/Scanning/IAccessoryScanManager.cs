/*
 * Contract for discovering accessories. StartScanning runs asynchronously with an optional
 * cancellation source, found devices collect in an observable list, and events announce devices
 * found and lost.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace CyveZo.App.Accessory.Scanning
{
    public interface IAccessoryScanManager
    {
        event EventHandler<ScanningDeviceEventArgs> OnDeviceFound;
        event EventHandler<ScanningDeviceEventArgs> OnDeviceLost;

        ObservableCollection<AccessoryScanItem> FoundDevices { get; }
        void ClearFoundDevices();
        void StopScanning();

        Task StartScanning(CancellationTokenSource scanCancellationTokenSource = null, bool cleanUp = true);
        bool IsScanning { get; }
    }
}
