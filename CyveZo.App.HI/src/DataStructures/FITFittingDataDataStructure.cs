/*
 * Parses a length-prefixed record where byte 0 is a length, byte 1 a type and bytes 2–3 a 16-bit
 * service UUID. The rest is an LTV list, which the constructor parses once into a dictionary keyed
 * by CustomType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common.DataStructures;

namespace BLE.HI.DataStructures
{
    public class FITFittingDataDataStructure
    {
        public enum CustomType : byte
        {
            CHARGING_INFORMATION = 0x00,
            CONNECTED_READ_FITTING_DATA = 0x10,
            SHATTERED_DEVICE_ID = 0x11,
            DEVICE_ID = 0x12,
            HI_MODEL_DATA = 0x13,
            RIE_DETECTION_DATA = 0x14,
            E2EPAIRINGDATA = 0x17,
            FITTINGBLOCKVER = 0x18,
        }

        private readonly byte[] _inputData;

        public IDictionary<CustomType, byte[]> CustomPayloadByCustomType { get; private set; }
        public byte OverallLength => _inputData[0];
        public byte OverallType => _inputData[1];
        public UInt16 ServiceUuid => BitConverter.ToUInt16(_inputData, 2);

        public HiModelData HiModelData 
        {
            get
            {
                // Builds a new HiModelData on every access, and its constructor throws unless the
                // HI_MODEL_DATA payload is exactly 40 bytes.
                if (CustomPayloadByCustomType == null || !CustomPayloadByCustomType.ContainsKey(CustomType.HI_MODEL_DATA))
                    return null;

                return new HiModelData(CustomPayloadByCustomType[CustomType.HI_MODEL_DATA]);
            }
        }
        
        public FITFittingDataDataStructure(Byte[] data)
        {
            _inputData = data;
            // The payload starts at index 4 and runs OverallLength - 3 bytes, so the length byte
            // counts the type, the UUID and the payload; e.g. length 10 takes indices 4–10.
            var fittingDataBytes = ByteHelper.GetRange(data, 1 + 3, OverallLength - 3);
            CustomPayloadByCustomType = ConvertDictionary(LTVParser.Parse(fittingDataBytes));
        }

        private IDictionary<CustomType, byte[]> ConvertDictionary(IDictionary<byte, byte[]> input)
        {
            // Keys are cast without checking, so an unlisted key byte still becomes a CustomType
            // entry.
            return input.ToDictionary(p => (CustomType)p.Key, p => p.Value);
        }
    }
}
