/*
 * Extends the base BLE advertisement package with fields decoded from accessory service data:
 * struct version, brand, id, type, serial number, firmware version, battery level, bondable flag
 * and broadcast id. The raw legacy and extended payloads live on the base class and are parsed
 * through the ParseType override, which picks out 16-bit UUID service data and dispatches by UUID.
 * ToBytes and FromBytes save and restore the object as XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;
using CyveZo.App.Accessory.Enums;
using BLE;
using Common.Logging;

namespace CyveZo.App.Accessory.Scanning
{
    public class AccessoryAdvertisementPackage : BLEAdvertisementPackage
    {
        static private readonly ILogger Logger = LogProvider.LogManager.GetLogger<AccessoryAdvertisementPackage>();

        public byte AccessoryStructVersion { get; set; }
        public int AccessoryBleId { get; set; }
        public byte[] Serialnumber { get; set; }
        public byte[] BroadcastId { get; set; }
        [XmlIgnore]
        public Version AccessoryFirmwareVersion { get; set; }

        /// <summary>
        /// Text form of the firmware version, used for XML serialization.
        /// </summary>
        [XmlElement("AccessoryFirmwareVersion")]
        [JsonIgnore]
        public string AccessoryFirmwareVersionText
        {
            get { return AccessoryFirmwareVersion?.ToString(); }
            // Null stays null, an empty string becomes version 0.0, and any other text goes
            // through Version.Parse, which throws on malformed input.
            set { AccessoryFirmwareVersion = value == null ? null : (value.Length == 0 ? new Version() : Version.Parse(value)); }
        }
        public int BatteryLevel { get; set; }
        public AccessoryType AccessoryType { get; set; }
        public byte Brand { get; set; }
        /// <summary>
        /// This property has only a private setter, so XmlSerializer skips it and it is not carried
        /// through ToBytes and FromBytes.
        /// </summary>
        public bool IsBondable { get; private set; }

        /// <summary>
        /// The decoded fields are filled by parsing both stored payloads as soon as the raw data
        /// has been assigned.
        /// </summary>
        [JsonConstructor]
        public AccessoryAdvertisementPackage(byte[] legacyAdvertisementPackage, byte[] extendedAdvertisementPackage, 
            string localName, BLEAdvertisementFlags advertisementFlags, List<Guid> services)
        {
            LegacyAdvertisementPackage = legacyAdvertisementPackage;
            ExtendedAdvertisementPackage = extendedAdvertisementPackage;
            LocalName = localName;
            AdvertisementFlags = advertisementFlags;
            Services = services;

            Parse(PackageType.ALL);
        }

        public AccessoryAdvertisementPackage(BLEAdvertisementPackage bluetoothAdvertisementPackage)
        {
            LegacyAdvertisementPackage = bluetoothAdvertisementPackage.LegacyAdvertisementPackage;
            ExtendedAdvertisementPackage = bluetoothAdvertisementPackage.ExtendedAdvertisementPackage;
            AdvertisementFlags = bluetoothAdvertisementPackage.AdvertisementFlags;
            Services = bluetoothAdvertisementPackage.Services;
            LocalName = bluetoothAdvertisementPackage.LocalName;
            Parse(PackageType.ALL);
        }

        /// <summary>
        /// XmlSerializer in FromBytes needs this parameterless constructor. No parsing happens
        /// here, so the fields come only from the XML.
        /// </summary>
        public AccessoryAdvertisementPackage()
        {
        }

        public void UpdatePackageData(BLEAdvertisementPackage package)
        {
            PackageType packageType;
            // Legacy data wins when the incoming package carries both kinds, and only that kind is
            // reparsed. A package with neither leaves this object unchanged, and decoded fields
            // that the new payload does not set keep their earlier values.
            if (package.LegacyAdvertisementPackage != null)
            {
                LegacyAdvertisementPackage = package.LegacyAdvertisementPackage;                
                packageType = PackageType.LEGACY;
            }
            else if (package.ExtendedAdvertisementPackage != null)
            {
                ExtendedAdvertisementPackage = package.ExtendedAdvertisementPackage;
                packageType = PackageType.EXTENDED;
            }
            else
            {
                return;
            }

            Parse(packageType);
        }

        private void Parse(PackageType packageType)
        {            
            // LEGACY and EXTENDED each parse only their own payload and then return. ALL parses
            // legacy first and extended second, so where both set the same field the extended
            // value remains.
            if (LegacyAdvertisementPackage != null && packageType == PackageType.LEGACY)
            {
                ParseCompleteAdvertisementPackage(LegacyAdvertisementPackage);
            }

            if (ExtendedAdvertisementPackage != null && packageType == PackageType.EXTENDED)
            {
                ParseCompleteAdvertisementPackage(ExtendedAdvertisementPackage);
            }

            if (packageType != PackageType.ALL)
            {
                return;
            }

            if (LegacyAdvertisementPackage != null)
            {
                ParseCompleteAdvertisementPackage(LegacyAdvertisementPackage);
            }

            if (ExtendedAdvertisementPackage != null)
            {
                ParseCompleteAdvertisementPackage(ExtendedAdvertisementPackage);
            }
        }        

        public byte[] ToBytes()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AccessoryAdvertisementPackage));
            MemoryStream stream = new MemoryStream();
            serializer.Serialize(stream, this);

            Logger.Trace("Serialize the bytes");
            return stream.ToArray();
        }

        static public AccessoryAdvertisementPackage FromBytes(byte[] bytes)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(AccessoryAdvertisementPackage));
            MemoryStream stream = new MemoryStream(bytes);

            Logger.Trace("Deserializing the bytes length {0} bytes {1}", bytes.Length, new LogArgumentDeferred(() => BitConverter.ToString(bytes)));
            // Throws if the bytes are not XML for this type.
            return (AccessoryAdvertisementPackage)serializer.Deserialize(stream);
        }

        // ReSharper disable once InconsistentNaming
        private const int ServiceData16BitUUID = 0x16;

        protected override void ParseType(int advertisementType, byte[] data, int length)
        {
            // Base handling runs first for every type. Only service data with a 16-bit UUID (type
            // 0x16) is inspected further here.
            base.ParseType(advertisementType, data, length);

            switch (advertisementType)
            {
                case ServiceData16BitUUID:

                    // The first two bytes hold the UUID low byte first: bytes 0x34, 0x12 give
                    // 0x1234.
                    int service16BitUUID = (((data[1] & 0xff) << 8) | (data[0] & 0xff));
                    if (service16BitUUID == AccessoryConstants.GNAcServiceUuid)
                    {
                        // The accessory block starts four bytes in. It comes after the two UUID
                        // bytes, the flags byte that ParseIsBondable reads from the full data, and
                        // one more byte.
                        ParseAccessoryServiceData(data.Skip(4).ToArray());
                        ParseIsBondable(data);
                    }
                    if (service16BitUUID == AccessoryConstants.BroadcastAudioAnnouncementServiceUuid)
                    {
                        ParseBroadcastAnnouncementServiceData(data.Skip(2).ToArray());
                    }
                    break;                
            }
        }

        // ReSharper disable once InconsistentNaming
        public void ParseAccessoryServiceData(byte[] data)
        {
            // Shorter blocks are ignored entirely. A package without a full 16-byte block
            // therefore keeps a null Serialnumber, which IsScanItemValid in the scan manager
            // rejects.
            if (data.Length >= 16)
            {
                AccessoryStructVersion = data[0];
                Brand = data[1];
                // BitConverter reads bytes 2 to 5 in the machine's byte order. Byte 4 is read
                // again below, shifted right by one, to give the type identifier: 0x0A gives 5.
                AccessoryBleId = BitConverter.ToInt32(data, 2);                
                byte accessoryBleType = (byte)(data[4] >> 1);
                AccessoryType = AccessoryTypeConverter.BleIdentifierToAccessoryType(accessoryBleType);

                // Serial number bytes 6 to 10 are stored in reverse order, byte 10 first.
                Serialnumber = new byte[] { data[10], data[9], data[8], data[7], data[6] };

                // Firmware bytes run from build to major: bytes 11 to 14 holding 7, 3, 2, 1 give
                // version 1.2.3.7.
                int fwBuild = Convert.ToInt32(data[11]);
                int fwRevision = Convert.ToInt32(data[12]);
                int fwMinor = Convert.ToInt32(data[13]);
                int fwMajor = Convert.ToInt32(data[14]);
                AccessoryFirmwareVersion = new Version(fwMajor, fwMinor, fwRevision, fwBuild);

                BatteryLevel = data[15];                
            }
        }

        // ReSharper disable once InconsistentNaming
        public void ParseBroadcastAnnouncementServiceData(byte[] data)
        {
            BroadcastId = data;
        }

        private void ParseIsBondable(byte[] data) 
        {
            // Data of two bytes or fewer holds only the UUID, so IsBondable is left unchanged.
            if (data.Length <= 2)
            {
                return;
            }

            // byte index 2
            byte servicesFieldFlags = data[2];
            // BitArray numbers bits from the least significant, so bit 2 is the value 0x04. A
            // flags byte of 0x05 makes the package bondable, while 0x03 does not.
            var servicesFieldFlagsBitArray = new BitArray(new byte[] { servicesFieldFlags });

            //bit index 2 in the respective byte
            IsBondable = servicesFieldFlagsBitArray.Get(2);
        }
    }
}
