/*
 * Waits for a BLE device advertising the DFU service that matches a given hearing instrument. Each
 * waited-for instrument has one TaskCompletionSource in a concurrent dictionary. The scan callback
 * completes the source whose instrument matches the advertisement, and the BLE scan stops when a
 * removal leaves the dictionary empty. A caller receives the device, or null when the wait is
 * cancelled.
 */
using BLE;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Model.Managers.DFUScanningManager.Implementation
{
    public class DfuScanningManager : IDfuScanningManager
    {
        private readonly IBLEManager _bleManager;
        private readonly ConcurrentDictionary<IHearingInstrument, TaskCompletionSource<IBLEDevice>> _scanningInstruments;

        public DfuScanningManager(IBLEManager bleManager)
        {
            _bleManager = bleManager ?? throw new ArgumentNullException(nameof(bleManager));
            _scanningInstruments = new ConcurrentDictionary<IHearingInstrument, TaskCompletionSource<IBLEDevice>>();
        }

        public void StopAllDfuScanning()
        {
            foreach (var instrument in _scanningInstruments.Keys.ToList())
            {
                StopDfuScanning(instrument);
            }
        }

        public void StopDfuScanning(IHearingInstrument hearingInstrument)
        {
            if (hearingInstrument == null)
            {
                return;
            }

            // Removing before cancelling means a second stop call for the same instrument does
            // nothing.
            if (_scanningInstruments.TryRemove(hearingInstrument, out var source))
            {
                source.TrySetCanceled();

                if (_scanningInstruments.IsEmpty)
                {
                    _bleManager.StopScanning();
                }
            }
        }

        public async Task<IBLEDevice> StartDfuScanning(IHearingInstrument hearingInstrument, CancellationToken cancellationToken)
        {
            // True only when this call's GetOrAdd factory created the entry. A second wait for the
            // same instrument shares the existing task and starts no further scan.
            var newScan = false;
            var tcs = _scanningInstruments.GetOrAdd(hearingInstrument ?? throw new ArgumentNullException(nameof(hearingInstrument)), _ =>
            {
                newScan = true;
                return new TaskCompletionSource<IBLEDevice>();
            });

            // Cancelling the token cancels the shared task, which ends every waiter on this
            // instrument.
            using (cancellationToken.Register(() => tcs.TrySetCanceled()))
            {
                if (newScan)
                {
                    _bleManager.StartScanning(FoundScannedDevice, new List<Guid> { GNConstants.DFUService });
                }

                try
                {
                    return await tcs.Task;
                }
                catch (OperationCanceledException)
                {
                    return null;
                }
                finally
                {
                    // Runs on success and on cancellation, removing the entry and stopping the
                    // scan if it was the last one.
                    StopDfuScanning(hearingInstrument);
                }
            }
        }

        private void FoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertisementPackage, int rssi)
        {
            var hiadv = new HIAdvertisementPackage(advertisementPackage);

            if (advertisementPackage == null)
            {
                return;
            }

            // Matches on the complete device ID taken from fitting data, or on the serial number;
            // the first matching instrument wins.
            var instrument = _scanningInstruments.Keys.FirstOrDefault(hi =>
            {
                return (hiadv.CompleteDeviceId == GetCompleteDeviceIDFromFittingData(hi.FittingData)) || (hiadv.SerialnumberAsLong == hi.Info.SerialNumberAsLong);
            });

            if (instrument == null)
            {
                return;
            }

            if (_scanningInstruments.TryGetValue(instrument, out var source))
            {
                source.TrySetResult(device);
            }
        }

        /// <summary>
        /// Walks length-prefixed records after a four-byte header; each record is a length byte
        /// followed by that many bytes, starting with a type byte. For example, bytes 9 then 0x12
        /// at indices 4 and 5 return the eight bytes from index 6 in machine byte order. A type
        /// other than 0x12 with length 3 moves the next length byte to index 8. Returns null for
        /// null data, data of five bytes or fewer, or no 0x12 record.
        /// </summary>
        ulong? GetCompleteDeviceIDFromFittingData(byte[] fittingData)
        {
            if (fittingData == null)
            {
                return null;
            }
            int offset = 4;

            while (offset < fittingData.Length)
            {
                byte length = fittingData[offset++];

                if (offset == fittingData.Length)
                {
                    break;
                }

                if (fittingData[offset] == 0x12)
                {
                    return BitConverter.ToUInt64(fittingData, offset + 1);
                }

                offset += length;
            }

            return null;
        }
    }
}
