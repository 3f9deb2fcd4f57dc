using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using CyveZo.App.Model.Managers.Scanning;

namespace CyveZo.App.Model.Managers
{
    /// <summary>
    /// Start takes a timeout and returns nothing. StartAsync returns the pairs and is cancelled
    /// through the token.
    /// </summary>
    public interface IPairingScanningManager : INotifyPropertyChanged
    {
        bool IsScanning { get; }
        event EventHandler<DeviceScanningStateChangedEventArgs> StateChanged;
        void Start(TimeSpan timeout);
        void Stop();
        Task<List<BleScanPair>> StartAsync(CancellationToken cancellationToken);
    }
}
