/*
 * Reads the raw bytes of one BLE characteristic: it discovers characteristics for the single given
 * GUID, reads the first match and returns its Data, or null when discovery finds none.
 */
using System;
using BLE;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace Model.Extensions
{
    internal static class BLEServiceExtensions
    {
        public static async Task<byte[]> ReadBytes(this IBLEService service, Guid characteristicsGuid)
        {
            var characteristics = await service.DiscoverCharacteristics(new List<Guid>() { characteristicsGuid });
            var characteristic = characteristics.FirstOrDefault();

            if (characteristic == null)
                return null;

            await characteristic.Read();

            return characteristic.Data;
        }
    }
}
