/*
 * ConnectedDevice sets up each test's device. It makes a BLEDroidDevice, marks its platform device
 * connected and connects it, fills the gatt with one service and completes discovery by calling
 * OnServicesDiscovered. The test then starts reads or writes and answers them through
 * OnCharacteristicRead and OnCharacteristicWrite, with a success or a Failure status.
 * MainLooperDone lets the looper run all the work posted so far before the test checks what has
 * started. One queue covers all devices: a read pending on one device holds back another device's
 * writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using BLE;
using BLE.Droid;
using BLE.Droid.Peripheral;
using Java.Util;
using Xunit;

namespace Gandalf.Tests.BLEDroid
{
    /// <summary>
    /// The tests play the remote device: they bring its link up, give its gatt a service and
    /// answer the GATT operations through the manager's callbacks, as Android's stack does. The
    /// manager works on the process's main looper, which an app's start in this process
    /// replaces and its end quits: these run apart from the app's tests, on a looper of their own.
    /// </summary>
    [Collection(Gandalf.Tests.App.AppCollection.Name)]
    public class BLEDroidManagerTests
    {
        /// <summary>
        /// The 16-bit UUID 0xFEFE on the Bluetooth base UUID; the scan record bytes FE FE match it.
        /// </summary>
        private static readonly Guid ServiceUuid = Guid.Parse("0000fefe-0000-1000-8000-00805f9b34fb");
        /// <summary>
        /// 257 is not a success status, so the manager handles it as a failed operation.
        /// </summary>
        private static readonly GattStatus Failure = (GattStatus)257;
        /// <summary>
        /// Every await is bounded by this wait, so an answer that never comes fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        private readonly BLEDroidManager _manager = new BLEDroidManager(Application.Context);
        private BluetoothGatt _gatt;

        public BLEDroidManagerTests()
        {
            // Prepared before Initialize, so the work the manager posts has a main looper to run
            // on.
            Looper.PrepareMainLooper();
            _manager.Initialize();
        }

        [Fact]
        public async Task QueuedWritesRunOneAtATimeInOrder()
        {
            var characteristics = await ConnectedDeviceWith("00000001-0000-0000-0000-000000000000", "00000002-0000-0000-0000-000000000000");
            var started = new List<string>();

            // The delegate runs when the write starts, so started records the order in which
            // writes begin.
            var first = characteristics[0].Write(() => { started.Add("first"); return new byte[] { 1 }; });
            var second = characteristics[1].Write(() => { started.Add("second"); return new byte[] { 2 }; });
            await MainLooperDone();
            Assert.Equal(new[] { "first" }, started);

            // Answering the first write completes it and lets the second start; the second is
            // never answered, so it stays incomplete.
            _manager.OnCharacteristicWrite(_gatt, GattCharacteristic(0), GattStatus.Success);
            Assert.Equal(BLEStatusCode.SUCCESS, await first.WaitAsync(Wait));
            await MainLooperDone();
            Assert.Equal(new[] { "first", "second" }, started);
            Assert.False(second.IsCompleted);
        }

        [Fact]
        public async Task TheNextQueuedWriteWaitsUntilARetriedWriteIsAnswered()
        {
            var characteristics = await ConnectedDeviceWith("00000001-0000-0000-0000-000000000000", "00000002-0000-0000-0000-000000000000");
            var started = new List<string>();

            var first = characteristics[0].Write(() => { started.Add("first"); return new byte[] { 1 }; });
            _ = characteristics[1].Write(() => { started.Add("second"); return new byte[] { 2 }; });
            // A failure answer does not free the queue: the first write is sent again and the
            // second still has not started.
            _manager.OnCharacteristicWrite(_gatt, GattCharacteristic(0), Failure);
            await MainLooperDone();
            Assert.Equal(new[] { "first" }, started);

            _manager.OnCharacteristicWrite(_gatt, GattCharacteristic(0), GattStatus.Success);
            Assert.Equal(BLEStatusCode.SUCCESS, await first.WaitAsync(Wait));
            await MainLooperDone();
            Assert.Equal(new[] { "first", "second" }, started);
        }

        [Fact]
        public async Task FailedReadIsRetriedUpToTheLimitAndASuccessResetsTheCount()
        {
            var characteristic = (await ConnectedDeviceWith("00000001-0000-0000-0000-000000000000")).Single();

            // Two failures, then a success: the read succeeds and Data takes the 7 set on the gatt
            // characteristic.
            var read = characteristic.Read();
            _manager.OnCharacteristicRead(_gatt, GattCharacteristic(0), Failure);
            _manager.OnCharacteristicRead(_gatt, GattCharacteristic(0), Failure);
            GattCharacteristic(0).SetValue(new byte[] { 7 });
            _manager.OnCharacteristicRead(_gatt, GattCharacteristic(0), GattStatus.Success);
            Assert.Equal(BLEStatusCode.SUCCESS, await read.WaitAsync(Wait));
            Assert.Equal(new byte[] { 7 }, characteristic.Data);

            // The earlier success reset the count, so the first three failures are retried and the
            // read stays pending. The fourth failure ends it with FAILED.
            read = characteristic.Read();
            for (var i = 0; i < 3; i++)
            {
                _manager.OnCharacteristicRead(_gatt, GattCharacteristic(0), Failure);
            }
            await MainLooperDone();
            Assert.False(read.IsCompleted);

            _manager.OnCharacteristicRead(_gatt, GattCharacteristic(0), Failure);
            Assert.Equal(BLEStatusCode.FAILED, await read.WaitAsync(Wait));
        }

        [Fact]
        public async Task GivingUpAReadLeavesAnotherDevicesQueuedWritesRunningOneAtATime()
        {
            // A second device with its own UUID. Its gatt is saved because the next
            // ConnectedDeviceWith call overwrites _gatt.
            var other = (await ConnectedDevice(Guid.Parse("00000000-0000-0000-0000-026e47000002"), "00000001-0000-0000-0000-000000000000")).Single();
            var otherGatt = _gatt;
            var characteristic = (await ConnectedDeviceWith("00000001-0000-0000-0000-000000000000")).Single();
            var started = new List<string>();

            var read = characteristic.Read();
            // These writes are queued behind the read on the first device.
            _ = other.Write(() => { started.Add("first"); return new byte[] { 1 }; });
            _ = other.Write(() => { started.Add("second"); return new byte[] { 2 }; });
            // Four failures use up the retries and fail the read.
            for (var i = 0; i < 4; i++)
            {
                _manager.OnCharacteristicRead(_gatt, GattCharacteristic(0), Failure);
            }
            Assert.Equal(BLEStatusCode.FAILED, await read.WaitAsync(Wait));
            await MainLooperDone();
            // Only the first write starts once the read is given up; the second still waits for
            // that write's answer.
            Assert.Equal(new[] { "first" }, started);

            _manager.OnCharacteristicWrite(otherGatt, otherGatt.Services[0].Characteristics[0], GattStatus.Success);
            await MainLooperDone();
            Assert.Equal(new[] { "first", "second" }, started);
        }

        [Fact]
        public async Task DiscoveryWithoutALinkFailsAndTheQueueMovesOn()
        {
            var characteristic = (await ConnectedDeviceWith("00000001-0000-0000-0000-000000000000")).Single();
            // Created but never marked connected, so it has no link.
            var unconnected = _manager.CreateDevice(Guid.Parse("00000000-0000-0000-0000-026e47000002"));

            await Assert.ThrowsAsync<BLEDeviceException>(() => unconnected.DiscoverServices().WaitAsync(Wait));

            var writeStarted = new TaskCompletionSource<bool>();
            // The write still starts after the failed discovery, so the failure did not block the
            // queue.
            _ = characteristic.Write(() => { writeStarted.SetResult(true); return new byte[] { 1 }; });
            await writeStarted.Task.WaitAsync(Wait);
        }

        [Fact]
        public void ScanResultsReachTheCallbackOnlyWhenTheyAdvertiseAFilteredService()
        {
            var found = new List<(IBLEDevice Device, BLEAdvertisementPackage Package)>();
            _manager.StartScanning((device, package, rssi) => found.Add((device, package)), new List<Guid> { ServiceUuid });
            // Made directly so the test can hand it scan results the way the stack would.
            var scanCallback = new BLEDroidScanCallback(_manager);

            // Each scan record holds one AD structure: length 3, type 3 (a complete list of 16-bit
            // UUIDs), then the UUID in little-endian order. FE FE matches the filter, while 0A 18
            // names another service, and that result is dropped.
            scanCallback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice("02:6E:47:00:00:01"), -60, new ScanRecord(new byte[] { 3, 3, 0xFE, 0xFE }, 2)));
            scanCallback.OnScanResult(ScanCallbackType.AllMatches, new ScanResult(new BluetoothDevice("02:6E:47:00:00:02"), -60, new ScanRecord(new byte[] { 3, 3, 0x0A, 0x18 }, 2)));

            var result = Assert.Single(found);
            // The device UUID ends with the MAC address 02:6E:47:00:00:01.
            Assert.Equal(Guid.Parse("00000000-0000-0000-0000-026e47000001"), result.Device.UUID);
            Assert.Contains(ServiceUuid, result.Package.Services);
            Assert.True(result.Package.AdvertisementFlags.IsBondable);
        }

        /// <summary>
        /// A device whose link is up and whose gatt holds one service with these characteristics,
        /// discovered through the manager.
        /// </summary>
        private Task<List<IBLECharacteristics>> ConnectedDeviceWith(params string[] characteristicUuids) =>
            ConnectedDevice(Guid.Parse("00000000-0000-0000-0000-026e47000001"), characteristicUuids);

        private async Task<List<IBLECharacteristics>> ConnectedDevice(Guid deviceUuid, params string[] characteristicUuids)
        {
            // The cast gives access to its platform device and gatt.
            var device = (BLEDroidDevice)_manager.CreateDevice(deviceUuid);
            device.device.ConnectionState = ProfileState.Connected;
            Assert.Equal(BLEDeviceState.Connected, await device.Connect().WaitAsync(Wait));
            // The gatt made by Connect; every later answer is sent with it, and the next call
            // replaces it.
            _gatt = device.gattDevice;

            var service = new BluetoothGattService(UUID.FromString(ServiceUuid.ToString()));
            foreach (var uuid in characteristicUuids)
            {
                service.Characteristics.Add(new BluetoothGattCharacteristic(service, UUID.FromString(uuid)));
            }
            // The service is added before discovery starts, so the discovery result contains it.
            _gatt.Services.Add(service);

            // Discovery is started first, then answered; Single expects the one service that was
            // added.
            var discovery = device.DiscoverServices();
            _manager.OnServicesDiscovered(_gatt, GattStatus.Success);
            return (await discovery.WaitAsync(Wait)).Single().Characteristics;
        }

        private BluetoothGattCharacteristic GattCharacteristic(int index) => _gatt.Services[0].Characteristics[index];

        /// <summary>
        /// Done when the main looper has run everything posted to it before.
        /// </summary>
        private static Task MainLooperDone()
        {
            var done = new TaskCompletionSource<bool>();
            // A looper runs messages in the order they were posted, so this runs after everything
            // posted before it.
            new Handler(Looper.MainLooper).Post(() => done.SetResult(true));
            return done.Task.WaitAsync(Wait);
        }
    }
}
