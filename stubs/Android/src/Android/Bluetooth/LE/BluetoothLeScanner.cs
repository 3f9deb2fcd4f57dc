// Stand-in for Mono.Android (not served): Android.Bluetooth.LE.BluetoothLeScanner, runs LE scans.
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Bluetooth.LE
{
    /// <summary>
    /// While a scan runs, each device in range that does not hold a link is heard every 200 ms,
    /// with its advertisement and signal strength, on the main thread.
    /// </summary>
    public sealed class BluetoothLeScanner : Java.Lang.Object
    {
        private readonly Dictionary<ScanCallback, CancellationTokenSource> _scans = new Dictionary<ScanCallback, CancellationTokenSource>();

        internal BluetoothLeScanner()
        {
        }

        public void StartScan(ScanCallback callback)
        {
            var scan = new CancellationTokenSource();
            lock (_scans)
            {
                StopScan(callback);
                _scans[callback] = scan;
            }
            Task.Run(() => Hear(callback, scan.Token));
        }

        public void StopScan(ScanCallback callback)
        {
            lock (_scans)
            {
                if (_scans.Remove(callback, out var scan))
                {
                    scan.Cancel();
                }
            }
        }

        private static async Task Hear(ScanCallback callback, CancellationToken scan)
        {
            var main = new Handler(Looper.MainLooper);
            while (!scan.IsCancellationRequested)
            {
                foreach (var peripheral in BluetoothPeripheral.All())
                {
                    var record = peripheral.ScanRecord;
                    if (peripheral.InRange && peripheral.ConnectionState != ProfileState.Connected && record != null)
                    {
                        var result = new ScanResult(new BluetoothDevice(peripheral.Address), peripheral.Rssi, new ScanRecord(record, Flags(record)));
                        main.Post(() => {
                            if (!scan.IsCancellationRequested)
                            {
                                callback.OnScanResult(ScanCallbackType.AllMatches, result);
                            }
                        });
                    }
                }
                await Task.Delay(200).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The value of the advertisement's flags field, -1 when it has none.
        /// </summary>
        private static int Flags(byte[] record)
        {
            for (int i = 0; i + 2 < record.Length && record[i] > 0; i += record[i] + 1)
            {
                if (record[i + 1] == 0x01)
                {
                    return record[i + 2];
                }
            }
            return -1;
        }
    }
}
