/*
 * Extends advertisement parsing with vendor-specific fields. The ParseType override handles the
 * two local-name types, 16-bit service-data entries for the ASHA, GNH and OTC ids, and
 * manufacturer-specific pieces, which are gathered and merged per company id. After the walk, the
 * entry under BT_VENDER_GN is decoded into device fields. The override does not fall back to the
 * base handling, so service UUID lists are not parsed here and Services holds only what a copied
 * package brought. ToBytes and FromBytes round-trip the public state through XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Common.DataStructures;
using Common.Logging;

namespace BLE
{
    public class HIAdvertisementPackage : BLEAdvertisementPackage
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<HIAdvertisementPackage>();

        private const int BT_VENDER_GN = 0x89;
        private const int FIT_FITTING_DATA_TYPE = 0x13;
        private const int SHOULD_READ_FITTING_DATA_TYPE = 0x10;
        private const int SHORT_DEVICE_ID_TYPE = 0x11;
        private const int COMPLETE_DEVICE_ID_TYPE = 0x12;
        private const int ANDROID_HELPER_TYPE = 0x16;

        public const ushort ASHA_SERVICE_UUID = 0xFDF0;
        public const ushort GNH_SERVICE_UUID = 0xFEFE;
        public const ushort OTC_SERVICE_UUID = 0xFD61;


        /// <summary>
        /// Becomes true when Services already holds GNConstants.GNService, when a manufacturer
        /// entry exists under BT_VENDER_GN, or when a GNH or OTC entry is long enough; nothing sets
        /// it back to false.
        /// </summary>
        public bool IsGnProvider = false;

        /// <summary>
        /// int.MinValue marks that no short device id was parsed, since parsed ids span only 24
        /// bits.
        /// </summary>
        public int ShortDeviceId { get; set; } = int.MinValue;
        public string ShortenedLocalName { get; set; }
        public string CompleteLocalName { get; set; }
        public string HardwarePlatform { get; set; }
        public byte BranRecConfig { get; set; }
        public bool IsLeftSide { get; set; }
        public byte Brand { get; set; }
        public byte DeviceReceiverConfig { get; set; }
        public byte[] Serialnumber { get; set; }
        public bool ShouldReadFittingData { get; set; }

        public ulong CompleteDeviceId { get; set; }

        public ulong SerialnumberAsLong
        {
            get
            {
                if (Serialnumber == null)
                {
                    return 0;
                }

                var temp = new byte[8];
                // The serial is zero-padded into eight bytes and read in BitConverter's host byte
                // order.
                Buffer.BlockCopy(Serialnumber, 0, temp, 0, Serialnumber.Length);

                return BitConverter.ToUInt64(temp, 0);
            }
        }

        public string SerialnumberAsText
        {
            get
            {
                if (Serialnumber == null)
                {
                    return "-";
                }

                var temp = new byte[Serialnumber.Length];
                for (var i = 0; i < Serialnumber.Length; i++)
                {
                    // Swaps the two hex digits of each byte, so 0x12 prints as "21".
                    temp[i] = (byte)((((Serialnumber[i] << 4) & 0xF0) | (Serialnumber[i] >> 4)));
                }

                return String.Join("", temp.Select(a => a.ToString("X2")));
            }
        }

        public ushort ConfigVersion { get; set; }
        public ushort DeviceOptions { get; set; }
        public ushort DeviceLabel { get; set; }
        public uint ProductId { get; set; }
        public uint OwnNetworkId { get; set; }
        public uint OtherNetworkId { get; set; }
        public uint LastFittedId { get; set; }
        public Version FirmwareVersion { get; set; }

        public byte[] RieDetectData { get; set; }
        public bool IsMFiCapable { get; set; }

        private Dictionary<int, byte[]> _manufactureData = new Dictionary<int, byte[]>();

        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It fills the names and the legacy
        /// package with empty values, so the parse that follows finds no pieces.
        /// </summary>
        public HIAdvertisementPackage()
        {
            if (this.ShortenedLocalName == null)
            {
                this.ShortenedLocalName = "";
            }

            if (this.CompleteLocalName == null)
            {
                this.CompleteLocalName = "";
            }

            if (this.LegacyAdvertisementPackage == null)
            {
                this.LegacyAdvertisementPackage = new byte[0];
            }

            this.Parse();
        }

        public HIAdvertisementPackage(BLEAdvertisementPackage advertisementPackage)
        {
            this.LegacyAdvertisementPackage = advertisementPackage.LegacyAdvertisementPackage;
            this.AdvertisementFlags = advertisementPackage.AdvertisementFlags;
            // Services is the same list instance as in the source package, not a copy. Only the
            // legacy bytes are parsed again; the extended package is not copied.
            this.Services = advertisementPackage.Services;
            this.LocalName = advertisementPackage.LocalName;
            this.CompleteLocalName = this.LocalName;

            this.Parse();

            if (Services.Contains(GNConstants.GNService))
            {
                IsGnProvider = true;
            }
        }

        private void Parse()
        {
            if (this.LegacyAdvertisementPackage != null)
            {
                this.ParseCompleteAdvertisementPackage(this.LegacyAdvertisementPackage);
            }
        }

        protected override void ParseCompleteAdvertisementPackage(byte[] advertisementData)
        {
            // A fresh dictionary for each parse keeps pieces from an earlier parse from being
            // merged into this one.
            this._manufactureData = new Dictionary<int, byte[]>();
            base.ParseCompleteAdvertisementPackage(advertisementData);

            if (_manufactureData.ContainsKey(BT_VENDER_GN))
            {
                IsGnProvider = true;
                ParseManufactureData(_manufactureData[BT_VENDER_GN]);
            }
        }

        protected override void ParseType(int advertisementType, byte[] data, int length)
        {
            switch (advertisementType)
            {
                case BLEConstants.SHORTENED_LOCAL_NAME:
                    ShortenedLocalName = Encoding.UTF8.GetString(data, 0, data.Length).Replace('\0', ' ').Trim();
                    break;
                case BLEConstants.COMPLETE_LOCAL_NAME:
                    CompleteLocalName = Encoding.UTF8.GetString(data, 0, data.Length).Replace('\0', ' ').Trim();
                    break;
                case ANDROID_HELPER_TYPE:
                    // The first two data bytes are a little-endian 16-bit UUID: F0 FD gives
                    // 0xFDF0, which matches ASHA_SERVICE_UUID. An entry shorter than three bytes
                    // throws IndexOutOfRangeException at data[2], which the base walk catches,
                    // ending the parse.
                    int id = ((data[1] & 0xFF) << 8) | (data[0] & 0xFF);
                    byte helperType = data[2];
                    Guid uuid = Guid.Parse($"0000{data[1]:x2}{data[0]:x2}-0000-1000-8000-00805F9B34FB");

                    if (!ServiceDataUUIDs.Contains(uuid))
                    {
                        ServiceDataUUIDs.Add(uuid);
                    }

                    if (id == ASHA_SERVICE_UUID)
                    {
                        // length counts the type byte, so 9 means at least 8 data bytes. After the
                        // UUID and helper type are skipped, five bytes remain, which is what
                        // ParseAshaCapabilities reads.
                        if (length >= 9)
                        {
                            if (helperType == 0x01) // V1
                            {
                                ParseAshaCapabilities(data.Skip(3).ToArray());
                            }
                        }
                    }
                    else if (id == GNH_SERVICE_UUID || id == OTC_SERVICE_UUID)
                    {

                        // Needs at least five data bytes. The two UUID bytes are skipped, so what
                        // is passed on starts with the first entry's length byte.
                        if (length >= 6)
                        {
                            IsGnProvider = true;
                            ParseGnhServiceData(data.Skip(2).ToArray());
                        }
                    }

                    break;
                case BLEConstants.MANUFACTURE_SPECIFIC:
                    // The company id is little-endian. The first piece is stored whole, id
                    // included; later pieces with the same id add only their payload, so 89 00 AA
                    // followed by 89 00 BB CC becomes 89 00 AA BB CC.
                    int manufactureId = (data[0]) | (data[1] << 8);

                    if (!_manufactureData.ContainsKey(manufactureId))
                    {
                        _manufactureData.Add(manufactureId, data);
                    }
                    else
                    {
                        byte[] temp = _manufactureData[manufactureId];
                        byte[] newtemp = new byte[temp.Length + data.Length - 2];
                        Array.Copy(temp, 0, newtemp, 0, temp.Length);
                        Array.Copy(data, 2, newtemp, temp.Length, data.Length - 2);
                        _manufactureData.Remove(manufactureId);
                        _manufactureData.Add(manufactureId, newtemp);
                    }
                    break;
            }
        }

        public void ParseManufactureData(byte[] data)
        {
            // The payload starts at index 2, after the company id. A zero at index 2 leaves every
            // field untouched, and bytes 3 to 7 form the five-byte serial.
            if (data.Length >= 8)
            {
                if (data[2] != 0x00)
                {
                    HardwarePlatform = new HwPlatform(data[2]).ToString();
                    Serialnumber = new[] {data[3], data[4], data[5], data[6], data[7]};
                }
            }

            // 31 bytes are needed because the last field, LastFittedId, occupies bytes 27 to 30.
            if (data.Length >= 31)
            {
                if (data[2] != 0x00)
                {
                    // Bit layout of the config byte, for example 0x35: bit 0 set means left side,
                    // bits 1-3 give brand 2, and bits 4-7 give receiver config 3.
                    BranRecConfig = data[8];
                    IsLeftSide = (BranRecConfig & 0x01) != 0;
                    Brand = (byte) ((BranRecConfig >> 1) & 0x07);
                    DeviceReceiverConfig = (byte) (BranRecConfig >> 4);

                    // Read in BitConverter's host byte order at offsets 9, 11 and 13 (16-bit) and
                    // 15, 19, 23 and 27 (32-bit).
                    ConfigVersion = BitConverter.ToUInt16(data, 9);
                    DeviceOptions = BitConverter.ToUInt16(data, 11);
                    DeviceLabel = BitConverter.ToUInt16(data, 13);
                    ProductId = BitConverter.ToUInt32(data, 15);
                    OwnNetworkId = BitConverter.ToUInt32(data, 0x13);
                    OtherNetworkId = BitConverter.ToUInt32(data, 0x17);
                    LastFittedId = BitConverter.ToUInt32(data, 0x1B);
                }
            }
        }

        public void ParseGnhServiceData(byte[] data)
        {
            // Each entry is a length byte followed by that many bytes, the first of which is the
            // entry type. Example: 02 10 00 04 11 01 02 03 holds entry 10 00, which sets
            // ShouldReadFittingData, and entry 11 01 02 03, which sets ShortDeviceId to 0x010203.
            // A zero length or an overrunning entry stops the walk.
            byte serviceLength = data[0];

            for (int i = 1; i < data.Length; i++)
            {
                if (serviceLength == 0 || i + serviceLength > data.Length)
                {
                    break;
                }

                var serviceData = new byte[serviceLength];
                Array.Copy(data, i, serviceData, 0, serviceLength);

                switch (serviceData[0])
                {
                    case SHOULD_READ_FITTING_DATA_TYPE:
                        this.ShouldReadFittingData = true;
                        break;
                    case SHORT_DEVICE_ID_TYPE:
                        if (serviceData.Length >= 4)
                        {
                            // The three id bytes are taken most significant first.
                            this.ShortDeviceId = (serviceData[3]) | (serviceData[2] << 8) | (serviceData[1] << 16);
                        }
                        break;
                    case FIT_FITTING_DATA_TYPE:
                        // The whole entry is passed on, type byte included, so its payload also
                        // starts at index 2.
                        this.ParseManufactureData(serviceData);
                        break;
                    case COMPLETE_DEVICE_ID_TYPE:
                        if (serviceData.Length >= 9)
                        {
                            this.CompleteDeviceId = BitConverter.ToUInt64(serviceData, 1);
                        }
                        break;
                    case ANDROID_HELPER_TYPE:
                        if (serviceData.Length >= 6)
                        {
                            ParseAshaCapabilities(serviceData.Skip(1).ToArray());
                        }
                        break;
                }

                // Moves to the next length byte. ElementAtOrDefault yields 0 past the end, which
                // ends the loop, and the loop's own increment steps past the length byte.
                i += serviceLength;
                serviceLength = data.ElementAtOrDefault(i);
            }
        }

        public void ParseAshaCapabilities(byte[] data)
        {
            var option = (int)data[0] & 0xFF;

            // Here a clear bit 0 means left, the reverse of the config byte in
            // ParseManufactureData. A clear bit 1 gives OtherNetworkId 0; otherwise it copies
            // OwnNetworkId. At least five bytes are needed.
            this.IsLeftSide = (option & 0x01) == 0x00;
            bool isMonoaural = (option & 0x02) == 0x00;
            this.OwnNetworkId = BitConverter.ToUInt32(data, 1);
            this.OtherNetworkId = isMonoaural ? 0 : this.OwnNetworkId;
        }

        public byte[] ToBytes()
        {
            // Only public read/write properties and public fields reach the XML, so the
            // manufacturer dictionary is left out.
            var ser = new XmlSerializer(typeof(HIAdvertisementPackage));
            MemoryStream stream = new MemoryStream();
            ser.Serialize(stream, this);
            Logger.Trace("Serialize the bytes");
            return stream.ToArray();
        }

        public static HIAdvertisementPackage FromBytes(byte[] bytes)
        {
            var deser = new XmlSerializer(typeof(HIAdvertisementPackage));
            MemoryStream stream = new MemoryStream(bytes);
            Logger.Trace("Deserializing the bytes length {0} bytes {1}", bytes.Length, new LogArgumentDeferred(() => BitConverter.ToString(bytes)));
            // The reader settings reject DTDs and resolve no external resources. The result's
            // values come from the XML; the stored legacy bytes are not parsed again.
            var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
            return (HIAdvertisementPackage)deser.Deserialize(reader);
        }
    }
}
