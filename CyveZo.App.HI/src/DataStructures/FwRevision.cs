/*
 * Wraps raw firmware revision bytes and converts them to text, either whole or with the leading
 * byte dropped.
 */
using System.Collections.Generic;
using System.Linq;

namespace BLE.HI.DataStructures
{
    public class FwRevision
    {
        // Skip byte is override flag, used for DFU update

        private readonly byte[] _data;

        public FwRevision(byte[] data)
        {
            _data = data;
        }

        public IEnumerable<byte> Data => _data;

        /// <summary>
        /// Drops only the leading byte before conversion.
        /// </summary>
        public string VersionWithoutFormat => StringProperty.GetStringFromBytes(_data.Skip(1).ToArray());

        public string VersionWithFormat => StringProperty.GetStringFromBytes(_data);
    }
}
