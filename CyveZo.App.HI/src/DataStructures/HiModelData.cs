/*
 * Decodes a fixed 40-byte model record: byte 0 is the version, byte 1 the hardware platform, bytes
 * 2–6 the serial, byte 7 the brand and receiver config, and bytes 8–19 the firmware revision. Six
 * integers follow from offset 20, read in the machine's byte order. Each wrapper object is rebuilt
 * on every property access.
 */
using System;
using System.Linq;
using Common.DataStructures;
using CyveZo.XPlatform.Transform;

namespace BLE.HI.DataStructures
{
    public class HiModelData
    {


        public byte[] Data { get; private set; }

        public byte HiModelDataVersion => Data[0];

        public HwPlatform HwPlatform => new HwPlatform(Data[1]);

        public byte[] SerialNo => ByteHelper.GetRange(Data, 2, 5);
        public string SerialNoAsText => GetStringFromBytes(SerialNo);

        public BrandRecConfig BrandRecConfig => new BrandRecConfig(Data[7]);

        public FwRevision FwRevision => new FwRevision(ByteHelper.GetRange(Data, 8, 12));

        public UInt16 DeviceOptions => BitConverter.ToUInt16(Data, 20);
        public UInt16 PrivateLabel => BitConverter.ToUInt16(Data, 22);
        public UInt32 ProductId => BitConverter.ToUInt32(Data, 24);
        public UInt32 OwnNetworkId => BitConverter.ToUInt32(Data, 28);
        public UInt32 OtherNetworkId => BitConverter.ToUInt32(Data, 32);
        public UInt32 LastFittedDate => BitConverter.ToUInt32(Data, 36);
        
        public HiModelData(byte[] data)
        {
            // The fixed offsets read up to byte 39, so any other length is rejected up front.
            if (data.Length != 40) 
                throw new ArgumentException("Length of HiModelData must be equal to 40 bytes.");
            this.Data = data;
        }

        private string GetStringFromBytes(byte[] data)
        {
            if (data == null)
                return null;
            var newData = new byte[data.Length];
            
            for(var x = 0; x < SerialNo.Length; x++)
            {
                // Swaps the two nibbles of each byte before hex formatting, e.g. serial bytes 0x12
                // 0x34 give "2143".
                newData[x] = (byte)((data[x] << 4 & 0xF0) | (data[x] >> 4));
            }

            return string.Join("", newData.Select(a => a.ToString("X2")));
        }
    }
}
