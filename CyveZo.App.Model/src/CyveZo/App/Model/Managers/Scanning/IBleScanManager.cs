/*
 * Initialize is given a scan configuration. The manager then reports scan status and searching
 * changes as events and returns scan pairs from SearchForDevices.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Model.Managers.Scanning.Configuration;

namespace Model.Managers.Scanning
{
    /// <summary>
    /// Decides when to search for default devices.
    /// </summary>
    public interface IBleScanManager
    {
        void Initialize(IScanManagerConfiguration configuration);

        event EventHandler<ScanningEvent> ScanStatusChanged;

        event EventHandler<bool> SearchingChanged;

        void StopScanning();

        /// <summary>
        /// Both parameters are optional: the token defaults to none and loopWhileNoMatch defaults
        /// to true.
        /// </summary>
        Task<List<BleScanPair>> SearchForDevices(
            CancellationToken cancellationToken = default,
            bool loopWhileNoMatch = true);
    }
}
