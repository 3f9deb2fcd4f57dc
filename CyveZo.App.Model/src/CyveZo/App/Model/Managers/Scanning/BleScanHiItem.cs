/*
 * Holds what a BLE scan learns about one hearing instrument and fills it from three sources:
 * advertisement packets through UpdateAdvertisementData, an HiModelData record through
 * PopulateFromHIModelData, or direct property reads on an IHIPlatform through
 * PopulateWithOutHIModelData. Signal strength is kept as a rolling average over the latest three
 * samples. Items compare and hash by Uuid alone, so two scan results with the same UUID count as
 * one item. Two logging helpers print the found pairs and each instrument's fields, with short
 * markers for missing or empty slots.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BLE;
using Common.Logging;
using BLE.HI;
using BLE.HI.DataStructures;
using BLE.HI.GN;
using Model.Managers.Scanning;
using CyveZo.XPlatform.BleIdentifier;

namespace Model.Managers.Scanning
{
    public class BleScanHiItem : IEquatable<BleScanHiItem>
    {
        public BleScanHiItem()
        {
        }

        public BleScanHiItem(HearingInstrumentSide side)
        {
            this.Side = side;
        }

        public HearingInstrumentSide Side { get; set; }

        /// <summary>
        /// Own ID Network address
        /// </summary>
        public ulong OwnId { get; set; }

        /// <summary>
        /// Other ID Network address
        /// </summary>
        public ulong OtherId { get; set; }

        /// <summary>
        /// Bluetooth UUID (probably less reliable than own ID address)
        /// </summary>
        public Guid Uuid { get; set; }

        /// <summary>
        /// Name of the device as reported by GNAccessoryName
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// A reference to the actual bluetooth device
        /// </summary>
        public IBLEDevice Device { get; set; }

        /// <summary>
        /// The brand ID as reported by GNDevInfoBrandID
        /// </summary>
        public byte BrandId { get; set; }

        /// <summary>
        /// The 0x600 type Hearing Instrument device ID as reported by GNDevInfoDeviceID.
        /// </summary>
        public uint ProductId { get; set; }

        /// <summary>
        /// The name of the device based on the ID (for logging on Android / Xamarin platform)
        /// </summary>
        public string ProductIdName { get; set; }

        /// <summary>
        /// Whether the Hi is rechargeable device or not
        /// </summary>
        public bool IsRechargeable { get; set; }

        /// <summary>
        /// Ring buffer of the latest three RSSI samples; _rssiCount counts every sample ever added
        /// and also picks the next slot by modulo.
        /// </summary>
        private readonly int[] _rssis = new int[3];
        private int _rssiCount;

        /// <summary>
        /// Rssi value
        /// </summary>
        public float Rssi
        {
            get
            {
                int sum = 0;
                // Averages only the filled slots, because count is capped at the buffer length.
                // With samples -60 and -70 the result is -65; after five samples a to e the slots
                // hold d, e, c, so the last three are averaged. Before any sample, count is 0 and
                // the float division gives NaN.
                int count = Math.Min(_rssis.Length, _rssiCount);
                for (int i = 0; i < count; i++)
                {
                    sum += _rssis[i];
                }

                return ((float) sum) / count;
            }
        }

        public string FirmwareRevision { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }
        
        public bool IsRandomResolvable { get; set; }

        public void AddRssi(int rssi)
        {
            // Once three samples exist, each new one overwrites the oldest: the fourth sample
            // (count 3) lands in slot 3 % 3 = 0.
            _rssis[_rssiCount++ % _rssis.Length] = rssi;
        }

        public void UpdateAdvertisementData(HIAdvertisementPackage advertisementData)
        {
            // Copies network IDs and flags from a single advertisement; IsRandomResolvable follows
            // ShouldReadFittingData.
            this.OwnId = advertisementData.OwnNetworkId;
            this.OtherId = advertisementData.OtherNetworkId;
            this.IsRandomResolvable = advertisementData.ShouldReadFittingData;
            this.IsMFiCapable = advertisementData.IsMFiCapable;
            // When the advertisement carries no flags, the item is treated as connectable.
            this.IsConnectable = advertisementData.AdvertisementFlags?.IsConnectable ?? true;
        }

        /// <inheritdoc />
        public bool Equals(BleScanHiItem other)
        {
            if (other == null)
            {
                return false;
            }

            // Equality uses only Uuid, matching GetHashCode, so Side, OwnId and the other fields
            // may differ between equal items.
            return this.Uuid == other.Uuid;
        }

        public virtual bool IsMissing { get; set; }

        public bool IsP4P5 { get; set; }

        /// <summary>
        /// Flag for connectable
        /// </summary>
        public bool IsConnectable { get; set; }

        /// <summary>
        /// MFi Feature capable flag
        /// </summary>
        public bool IsMFiCapable { get; internal set; }

        /// <summary>
        /// Determines if the device can support LeAudio Streaming
        /// </summary>
        public bool IsLeAudioCapable { get; internal set; }

        public override int GetHashCode()
        {
            return this.Uuid.GetHashCode();
        }
    }

    internal static class BleScanHIItemExtension
    {
        public static void PopulateFromHIModelData(this BleScanHiItem item, HiModelData hiModelData)
        {
            // Takes side, IDs and firmware data straight from the model data; the product name is
            // looked up from the product ID and the brand in BrandRecConfig.
            item.Side = hiModelData.BrandRecConfig.IsLeftSide ? HearingInstrumentSide.Left : HearingInstrumentSide.Right;
            item.OwnId = hiModelData.OwnNetworkId;
            item.OtherId = hiModelData.OtherNetworkId;
            item.FirmwareRevision = hiModelData.FwRevision.VersionWithoutFormat;
            item.SerialNumber = hiModelData.SerialNoAsText;
            item.ProductId = hiModelData.ProductId;
            item.ProductIdName = BleIdentifier.GetDeviceName((int) hiModelData.ProductId, hiModelData.BrandRecConfig.Brand);
        }

        public static async Task PopulateWithOutHIModelData(this BleScanHiItem item, IHIPlatform platform,
            CancellationToken cancellationToken)
        {
            // Gets the property objects first; device ID and brand ID are left out of the batch
            // read below and are read later only when needed.
            GNLeftRight gnLeftRight = await platform.Get<GNLeftRight>();
            var gnOwnId = await platform.Get<GNOwnID>();
            var gnOtherId = await platform.Get<GNOtherID>();
            GNDevInfoDeviceID gnDeviceId = await platform.Get<GNDevInfoDeviceID>();
            GNDevInfoBrandID gnDeviceBrandId = await platform.Get<GNDevInfoBrandID>();
            DevInfoFWRevision firmwareRevision = await platform.Get<DevInfoFWRevision>();
            DevInfoSerialNumber serialNumber = await platform.Get<DevInfoSerialNumber>();

            // One batch read fills side, network IDs, firmware revision and serial number before
            // any of their values are used.
            await platform.Read(new IHIProperty[]
            {
                gnLeftRight,
                gnOwnId,
                gnOtherId,
                firmwareRevision,
                serialNumber
            });

            item.Side = gnLeftRight.IsLeftSide ? HearingInstrumentSide.Left : HearingInstrumentSide.Right;
            item.FirmwareRevision = firmwareRevision.GetFirmwareRevision();
            item.SerialNumber = serialNumber.GetSerialNumber();

            // When the platform offers a device ID property, network IDs go through
            // FromNetworkAddress and product details are looked up; otherwise the else branch
            // keeps the raw IDs.
            if (gnDeviceId != null)
            {
                // The identifier is built after PopulateProductId runs, so it uses the product and
                // brand IDs held by the item.
                item.OwnId = NetworkIDProperty.FromNetworkAddress(gnOwnId.ToLong());
                item.OtherId = NetworkIDProperty.FromNetworkAddress(gnOtherId.ToLong());
                await PopulateProductId(item, platform, gnDeviceId, gnDeviceBrandId,cancellationToken);
                var bleIdentifier = new BleIdentifier((int)item.ProductId, (Brand)item.BrandId);
                item.ProductIdName = bleIdentifier.ToDeviceNameWithBrandInfo();
                item.IsP4P5 = false;
                // Rechargeable is derived from the battery size that the identifier reports for
                // this product and brand.
                item.IsRechargeable = bleIdentifier.BatterySize == BatterySize.Rechargeable;
            }
            else
            {
                // Without a device ID the item is marked P4P5, with product ID 0 and not
                // rechargeable.
                item.OwnId = gnOwnId.ToLong();
                item.OtherId = gnOtherId.ToLong();
                item.ProductId = 0;
                item.IsP4P5 = true;
                item.IsRechargeable = false;
            }
        }

        private static async Task PopulateProductId(this BleScanHiItem item, IHIPlatform platform, GNDevInfoDeviceID gnDeviceId, GNDevInfoBrandID gnDeviceBrandId, CancellationToken cancellationToken)
        {
            // Reads only when no product ID is set yet; an item whose ProductId is already nonzero
            // keeps its current ProductId and BrandId.
            if(item.ProductId == 0)
            {
                await platform.Read(new IHIProperty[]
                {
                    gnDeviceId,
                    gnDeviceBrandId,
                });
                item.ProductId = gnDeviceId.GetDevInfoDeviceID();
                item.BrandId = gnDeviceBrandId.GetBrandId();
            }
        }

        public static void PrintFoundPairs(this ILogger logger, 
            System.Collections.Generic.List<BleScanPair> foundPairs, 
            System.Collections.Generic.List<BleScanHiItem> foundDevices)
        {
            // Each pair is numbered from 1 and framed by 60-dash separator lines; both sides are
            // printed for every pair.
            logger.Info(new string('-', 60));
            logger.Info("Found from Scanning, HI pairs: {0}, Devices: {1}", foundPairs.Count, foundDevices.Count);
            for (int i = 0; i < foundPairs.Count; i++)
            {
                var foundPair = foundPairs[i];
                logger.Info(new string('-', 60));
                logger.Info("#{0}: {1} ({2})", i + 1, foundPair.DeviceName, foundPair.Configuration);

                logger.Info("  Left HI:");
                PrintBleScanHIItem(logger, foundPair.LeftHearingInstrument);

                logger.Info("  Right HI:");
                PrintBleScanHIItem(logger, foundPair.RightHearingInstrument);
            }
            logger.Info(new string('-', 60));
        }

        public static void PrintBleScanHIItem(this ILogger logger, BleScanHiItem bleScanHiItem)
        {
            // IsMissing is checked before OwnId, so a missing item prints Missing whatever its ID;
            // an OwnId of 0 is taken as no instrument and prints None.
            if (bleScanHiItem.IsMissing)
            {
                logger.Info($"    Missing");
            }
            else if (bleScanHiItem.OwnId == 0)
            {
                logger.Info($"    None");
            }
            else
            {
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.Uuid), bleScanHiItem.Uuid);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.FirmwareRevision), bleScanHiItem.FirmwareRevision);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.ModelNumber), bleScanHiItem.ModelNumber);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.SerialNumber), bleScanHiItem.SerialNumber);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.IsP4P5), bleScanHiItem.IsP4P5);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.IsRandomResolvable), bleScanHiItem.IsRandomResolvable);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.OtherId), bleScanHiItem.OtherId);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.OwnId), bleScanHiItem.OwnId);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.ProductIdName), bleScanHiItem.ProductIdName);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.ProductId), bleScanHiItem.ProductId);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.IsRechargeable), bleScanHiItem.IsRechargeable);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.IsConnectable), bleScanHiItem.IsConnectable);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.IsMFiCapable), bleScanHiItem.IsMFiCapable);
                logger.Info("    {0}: {1}", nameof(BleScanHiItem.IsLeAudioCapable), bleScanHiItem.IsLeAudioCapable);
            }
        }
    }
}
