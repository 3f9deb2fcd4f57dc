/*
 * Entry point for the BLE stack. Scanning reports each found device with advertisement data and
 * RSSI through a callback, optionally limited by service UUIDs that default to null. State changes
 * arrive by event. The host can also publish L2CAP channels and GATT services and start or stop
 * advertising.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BLE.HI;

namespace BLE
{
	public delegate void FoundScannedDevice(IBLEDevice device, BLEAdvertisementPackage advertismentData, int rssi);
	public delegate void BLEStateChanged(BLEState state);

    public interface IBLEManager
    {
        Task<List<IBLEDevice>> RetrieveDevices(List<Guid> serviceUUIDs);
        void Initialize();

		void StartScanning(FoundScannedDevice callback, List<Guid> serviceUUIDs = default(List<Guid>)); 

        bool IsScanning { get; }
        void StopScanning();

		BLEState State { get; }
		IBLEDevice CreateDevice(Guid uuid);

		event BLEStateChanged OnStateChanged;

		Task<BLEHostInformation> GetHostInformation ();

		PlatformOS Platform { get; }

		Task<int> PublishL2CAPChannel (bool encryptionRequired);

		Task UnpublishL2CAPChannel (int psm);

		event EventHandler<L2CAPChannelAcceptedArgs> AcceptedL2CAPChannel;

        Task PublishService(BLEService service);

        Task UnpublishService(BLEService service);

        Task StartAdvertising();

		Task StopAdvertising();
    }
}
