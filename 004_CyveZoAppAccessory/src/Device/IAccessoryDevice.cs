using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using CyveZo.App.Accessory.DataModels;
using CyveZo.App.Accessory.Enums;
using CyveZo.App.Accessory.Scanning;
using BLE;
using CyveZo.XPlatform.CommonDataFormatAPI.Models;

namespace CyveZo.App.Accessory.Device
{
    /// <summary>
    /// Deserialising through this interface goes through AccessoryDeviceConverter, so the right
    /// concrete class is created.
    /// </summary>
    [JsonConverter(typeof(AccessoryDeviceConverter))]
    public interface IAccessoryDevice
    {
        bool IsDemoDevice { get; }
        AccessoryType AccessoryType { get; }
        string Name { get; }
        Guid UUID { get; }
        AccessoryAdvertisementPackage AdvertisementPackage { get; }
        byte[] ConfigurationCache { get; }
        /// <summary>
        /// The settings decoded from ConfigurationCache, as the device last reported them.
        /// </summary>
        AccessorySettings SettingsCache { get; }
        List<byte[]> BondingListCache { get; }
        Dictionary<byte[], string> BondedDevicesCache { get; }
        bool IsKnown { get; }
        bool? HasBattery { get; }

        void UpdateAdvertisementPackageData(AccessoryAdvertisementPackage newAdvertisementPackage);

        Task<bool> Connect(int? timeout = null, bool onlyDiscoverUnEncryptedCharacteristics = false);
        Task<bool> Disconnect();
        BLEDeviceState? DeviceState { get; }
        event EventHandler<BLEDeviceState> OnDeviceStateChanged;

        BLEBondState BondState { get; }
        Task<BLEBondState> CreateBond();
        Task<BLEBondState> TryCreateBond(TimeSpan connectionTimeout);
        /// <summary>
        /// UpdateData tells the caller whether the stored device record should be saved again.
        /// </summary>
        Task<(bool Success, bool UpdateData)> RemoveBonds();

        Task<bool> StartFirmwareUpdate(BleProtocol bleProtocol, FirmwareUpdatePackageData firmwarePackage);
        Task StopFirmwareUpdate();
        event EventHandler<bool> FirmwareUpdateCompleted;
        event EventHandler<float> FirmwareUpdateProgress;

        Task<(bool Success, Version Version)> GetFirmwareVersion();
        Task<(bool Success, bool ClearPreviousCommandQueue)> RestartDevice();
        TimeSpan FirmwareUpdateElapsedTime { get; }

        Task<(bool Success, AccessorySettings Settings)> GetSettings();
        Task<(bool Success, bool UpdateData)> SetStereoEnabled(bool enabled);
        Task<(bool Success, bool UpdateData)> SetEncryptionEnabled(bool enabled);
        Task<(bool Success, bool UpdateData)> SetVolume(int value);
        Task<(bool Success, bool UpdateData)> SetSoundDelay(int value);
        Task<(bool Success, bool UpdateData)> SetDeviceName(string deviceName);
        Task<(bool Success, bool UpdateData)> GetAutomaticStreaming();
        Task<(bool Success, bool UpdateData)> SetBroadcastCode(string broadcastCode);
        Task<(bool Success, bool IsBonded)> IsDeviceBonded(byte[] btAddress);
        Task<(bool Success, bool ClearPreviousCommandQueue)> RequestLinkDisconnect();
    }
}
