/*
 * Keeps raw advertisement bytes and pulls service UUIDs and the local name out of them. The bytes
 * form a sequence of pieces, each made of a length byte, a type byte and length minus one data
 * bytes. The walk copies each piece's data and hands it to ParseType, which subclasses override to
 * handle more types. UUIDs accumulate in Services across calls with duplicates skipped, while each
 * new name overwrites the last.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Common.Logging;

namespace BLE
{
    public class BLEAdvertisementPackage
    {
        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<BLEAdvertisementPackage>();
        
        public byte[] LegacyAdvertisementPackage { get; set; }
        public byte[] ExtendedAdvertisementPackage { get; set; }
        public BLEAdvertisementFlags AdvertisementFlags { get; set; }

        public List<Guid> Services { get; set; } = new List<Guid>();
        public List<Guid> ServiceDataUUIDs { get; set; } = new List<Guid>();

        public string LocalName { get; set; }

        /// <summary>
        /// A null array changes nothing. Any type other than Legacy or Extended stores the same
        /// array in both slots. Only the array passed in is parsed.
        /// </summary>
        public void SetAdvertisementPackage(byte[] advertisementData, PackageType packageType)
        {
            if (advertisementData == null)
            {
                return;
            }

            switch (packageType)
            {
                case PackageType.Legacy:
                    LegacyAdvertisementPackage = advertisementData;
                    break;
                case PackageType.Extended:
                    ExtendedAdvertisementPackage = advertisementData;
                    break;
                default:
                    LegacyAdvertisementPackage = ExtendedAdvertisementPackage = advertisementData;
                    break;
            }

            ParseCompleteAdvertisementPackage(advertisementData);
        }

        protected virtual void ParseCompleteAdvertisementPackage(byte[] advertisementData)
        {
            // An index error raised while reading a piece, here or in an override of ParseType,
            // ends the walk silently and keeps whatever was already collected.
            try
            {
                var index = 0;
                // Stops when fewer than two bytes remain, so each pass can read a length byte and
                // a type byte. Example: 03 03 20 FD is one piece with length 3, type 3 and data 20
                // FD.
                while (index < advertisementData.Length - 1)
                {
                    var pieceLength = advertisementData[index++];
                    var pieceType = advertisementData[index++];

                    // A length of 1 is a type with no data, so nothing is handed to ParseType.
                    if (pieceLength > 1)
                    {
                        // A piece whose declared data runs past the end of the array ends the
                        // walk; the pieces before it stay parsed.
                        if (index + pieceLength - 1 > advertisementData.Length)
                        {
                            break;
                        }

                        var pieceData = new byte[pieceLength - 1];
                        Array.Copy(advertisementData, index, pieceData, 0, pieceData.Length);
                        // The length passed on counts the type byte, so it is one more than
                        // data.Length.
                        ParseType(pieceType, pieceData, pieceLength);
                    }

                    index += pieceLength - 1;
                }
            }
            catch (IndexOutOfRangeException)
            {
            }
        }

        protected virtual void ParseType(int advertisementType, byte[] data, int length)
        {
            switch (advertisementType)
            {
                case BLEConstants.COMPLETE_16_BIT_SERVICE_UUIDS:
                case BLEConstants.SHORTENED_16_BIT_SERVICE_UUIDS:
                    Parse16BitServiceUUID(data);
                    break;
                case BLEConstants.COMPLETE_32_BIT_SERVICE_UUIDS:
                case BLEConstants.SHORTENED_32_BIT_SERVICE_UUIDS:
                    Parse32BitServiceUUID(data);
                    break;
                case BLEConstants.COMPLETE_128_BIT_SERVICE_UUIDS:
                case BLEConstants.SHORTENED_128_BIT_SERVICE_UUIDS:
                    Parse128BitServiceUUID(data);
                    break;
                case BLEConstants.COMPLETE_LOCAL_NAME:
                    ParseLocalName(data);
                    break;
            }
        }

        private void Parse16BitServiceUUID(byte[] uuids)
        {
            var temp = new byte[2];

            // Reads the data in 2-byte steps and ignores a trailing odd byte. Each pair is
            // little-endian, so 20 FD becomes 0000fd20-0000-1000-8000-00805f9b34fb.
            for (var i = 0; i + temp.Length <= uuids.Length;)
            {
                Array.Copy(uuids, i, temp, 0, temp.Length);
                i += temp.Length;

                var guid = Guid.Parse($"0000{temp[1]:x2}{temp[0]:x2}-0000-1000-8000-00805F9B34FB");

                if (!Services.Contains(guid))
                {
                    Services.Add(guid);
                }
            }
        }

        private void Parse32BitServiceUUID(byte[] uuids)
        {
            var temp = new byte[4];

            // Only whole 4-byte groups are read; leftover bytes are ignored.
            for (var i = 0; i + temp.Length <= uuids.Length;)
            {
                Array.Copy(uuids, i, temp, 0, temp.Length);
                i += temp.Length;

                var guid = Guid.Parse($"{temp[0]:x2}{temp[1]:x2}{temp[2]:x2}{temp[3]:x2}-0000-1000-8000-00805F9B34FB");
                if (!Services.Contains(guid))
                {
                    Services.Add(guid);
                }
            }
        }

        private void Parse128BitServiceUUID(byte[] uuids)
        {
            var temp = new byte[16];

            for (var i = 0; i + temp.Length <= uuids.Length;)
            {
                Array.Copy(uuids, i, temp, 0, temp.Length);
                i += temp.Length;
                // Reversing the 16 bytes puts the last byte received first, so it becomes the
                // leading two hex digits of the GUID text.
                Array.Reverse(temp);

                var guid = new Guid($"{temp[0]:x2}{temp[1]:x2}{temp[2]:x2}{temp[3]:x2}-{temp[4]:x2}{temp[5]:x2}-{temp[6]:x2}{temp[7]:x2}-{temp[8]:x2}{temp[9]:x2}-{temp[10]:x2}{temp[11]:x2}{temp[12]:x2}{temp[13]:x2}{temp[14]:x2}{temp[15]:x2}");

                if (!Services.Contains(guid))
                {
                    Services.Add(guid);
                }
            }
        }

        private void ParseLocalName(byte[] name)
        {
            // Every data byte is decoded as UTF-8, with no trimming.
            LocalName = Encoding.UTF8.GetString(name);
        }
    }
}
