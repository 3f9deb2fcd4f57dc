/*
 * Declares the contract every accessory device class meets: identity, the cached configuration and
 * bonding data, connection and bond control, firmware update, and reading or changing device
 * settings. Devices restored from storage get their caches through the factory's first overload,
 * while live devices get them through the base class. Most device operations are asynchronous and
 * return a completed flag alongside their result, and state changes and firmware progress are
 * reported through events.
 */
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
        /// <summary>
        /// Byte-array keys compare by reference by default, so a new array holding the same address
        /// bytes will not find an existing entry.
        /// </summary>
        Dictionary<byte[], string> BondedDevicesCache { get; }
        bool IsKnown { get; }
        /// <summary>
        /// MultiMic returns true, TvStreamer3 returns false and UnknownAccessory returns null.
        /// </summary>
        bool? HasBattery { get; }

        void UpdateAdvertisementPackageData(AccessoryAdvertisementPackage newAdvertisementPackage);

        Task<bool> Connect(int? timeout = null, bool onlyDiscoverUnEncryptedCharacteristics = false);
        Task<bool> Disconnect();
        BLEDeviceState? DeviceState { get; }
        event EventHandler<BLEDeviceState> OnDeviceStateChanged;

        BLEBondState BondState { get; }
        Task<BLEBondState> CreateBond();
        Task<BLEBondState> TryCreateBond(TimeSpan connectionTimeout);
        Task<(bool operationCompleted, bool operationSuccessful)> RemoveBonds();

        Task<bool> StartFirmwareUpdate(BleProtocol bleProtocol, FirmwareUpdatePackageData firmwarePackage);
        Task StopFirmwareUpdate();
        event EventHandler<bool> FirmwareUpdateCompleted;
        event EventHandler<float> FirmwareUpdateProgress;

        Task<(bool operationCompleted, Version firmwareVersion)> GetFirmwareVersion();
        Task<(bool operationCompleted, bool operationSuccessful)> RestartDevice();
        TimeSpan FirmwareUpdateElapsedTime { get; }

        Task<(bool operationCompleted, AccessorySettings)> GetSettings();
        Task<(bool operationCompleted, bool operationSuccessful)> SetStereoEnabled(bool enabled);
        Task<(bool operationCompleted, bool operationSuccessful)> SetEncryptionEnabled(bool enabled);
        /// <summary>
        /// AccessoryDeviceHelper reads volume back as a signed byte, so only values from -128 to
        /// 127 survive a round trip through the settings block.
        /// </summary>
        Task<(bool operationCompleted, bool operationSuccessful)> SetVolume(int value);
        /// <summary>
        /// The settings block holds the delay as an unsigned 16-bit field, giving a range of 0 to
        /// 65535.
        /// </summary>
        Task<(bool operationCompleted, bool operationSuccessful)> SetSoundDelay(int value);
        Task<(bool operationCompleted, bool operationSuccessful)> SetDeviceName(string deviceName);
        Task<(bool operationCompleted, bool automaticStreamingEnabled)> GetAutomaticStreaming();
        Task<(bool operationCompleted, bool operationSuccessful)> SetBroadcastCode(string broadcastCode);
        Task<(bool operationCompleted, bool isBonded)> IsDeviceBonded(byte[] btAddress);
        Task<(bool operationCompleted, bool operationSuccessful)> RequestLinkDisconnect();
    }
}
