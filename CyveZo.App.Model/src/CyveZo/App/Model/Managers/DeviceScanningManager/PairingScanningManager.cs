using Common.Logging;
using Model.Extensions;
using Model.Managers.Scanning;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Model.Managers.DeviceScanningManager
{
    /// <summary>
    /// Implementation of the <see cref="IPairingScanningManager"/> interface for discovering pairing candidates.
    /// </summary>
    /// <seealso cref="IPairingScanningManager" />
    public class PairingScanningManager : IPairingScanningManager
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<PairingScanningManager>();

        protected readonly IBleScanManager _bleScanManager;
        protected CancellationTokenSource _cancellationTokenSource;

        public PairingScanningManager(IBleScanManager bleScanManager)
        {
            _bleScanManager = bleScanManager ?? throw new ArgumentNullException(nameof(bleScanManager));
            // Called with null at construction, so initialization happens before any scan is
            // started.
            _bleScanManager.Initialize(null);
        }

        private bool _isScanning;

        /// <summary>
        /// Indicates if a scan is ongoing
        /// </summary>
        public bool IsScanning
        {
            get => _isScanning;
            set => this.SetProperty(ref _isScanning, value);
        }

        /// <summary>
        /// An eventHandler to retrieve the results that is otherwise returned from the async method start
        /// <seealso cref="StartAsync(CancellationToken)"/>
        /// </summary>
        public event EventHandler<DeviceScanningStateChangedEventArgs> StateChanged;

        /// <summary>
        /// Start scanning for pairing candidates
        /// </summary>
        /// <param name="timeout">Timeout for discovering. If no devices are discovered before timeout, the method will return null</param>

        public void Start(TimeSpan timeout)
        {
            // While a scan is running this call does nothing, and the timeout of the earlier call
            // stays in force.
            if (IsScanning)
            {
                return;
            }
            // The timeout cancels this source by itself, and Stop cancels it early. The scan loop
            // watches this source.
            _cancellationTokenSource = new CancellationTokenSource(timeout);

            // Not awaited, so with this entry point results arrive only through StateChanged.
            StartAsync(_cancellationTokenSource.Token);
        }

        public async Task<List<BleScanPair>> StartAsync(CancellationToken cancellationToken)
        {
            // Returns null here, the same as after cancellation or an error, so a null result does
            // not tell the caller which case occurred.
            if (IsScanning)
            {
                return null;
            }
            return await StartScan(cancellationToken);
        }

        public void Stop()
        {
            _cancellationTokenSource?.Cancel();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual async Task<List<BleScanPair>> StartScan(CancellationToken cancellationToken)
        {
            try
            {
                IsScanning = true;

                var deviceCandidates = new List<BleScanPair>();

                // Keeps searching until at least one complete pair is found or the token parameter
                // is cancelled.
                while (!cancellationToken.IsCancellationRequested && deviceCandidates.Any() == false)
                {
                    var foundDevices = await _bleScanManager.SearchForDevices(cancellationToken, true);

                    // A null or empty result just repeats the search.
                    if (foundDevices?.Any() == true)
                    {
                        var filteredScanPairs = FilterDeviceCandidates(foundDevices);
                        deviceCandidates.AddRange(filteredScanPairs);
                    }
                }

                // Ensure operation is not cancelled
                cancellationToken.ThrowIfCancellationRequested();

                // Raises one StateChanged event per pair, in the order found, before the list is
                // returned.
                foreach (var candiate in deviceCandidates.Select(c => new DeviceScanningStateChangedEventArgs(c)))
                {
                    StateChanged?.Invoke(this, candiate);
                }

                return deviceCandidates;
            }
            catch (OperationCanceledException)
            {
                Logger.Info("Pairing scanning was cancelled");
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Pairing scanning failed");
            }
            finally
            {
                // Cleared on every path so that a later Start is accepted.
                IsScanning = false;
            }

            // Reached only after cancellation or an error, which are logged above.
            return null;
        }

        /// <summary>
        /// Filter devices candidates
        /// </summary>
        protected virtual IEnumerable<BleScanPair> FilterDeviceCandidates(List<BleScanPair> scanPairs)
        {
            // Keeps pairs that are complete and have both sides set. A monaural pair with a
            // placeholder on its unused side still passes, because the placeholder object is not
            // null.
            return scanPairs.Where(d =>
                d != null
                && d.IsComplete
                && d.RightHearingInstrument != null
                && d.LeftHearingInstrument != null);
        }
    }
}
