/*
 * Scans for devices to pair. Start takes a timeout and Stop ends the scan, while StartAsync takes
 * a cancellation token and returns a list of BleScanPair. IsScanning and StateChanged report the
 * scanning state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Model.Managers.Scanning;

namespace Model.Managers
{
    public interface IPairingScanningManager : INotifyPropertyChanged
    {
        bool IsScanning { get; }
        event EventHandler<DeviceScanningStateChangedEventArgs> StateChanged;
        void Start(TimeSpan timeout);
        void Stop();
        Task<List<BleScanPair>> StartAsync(CancellationToken cancellationToken);
    }
}
