using System;
using System.Threading.Tasks;

namespace BLE.HI.DFU
{
    public class DFUMtu : PlatformProperty
    {
      /// <summary>Obtain the DFU MTU from the device; 23 is used when the device reports 0.</summary>
      public async Task<UInt16> ReadMTU()
      {
        await Read();

        // Little-endian, for example bytes F4 00 give 244. Fewer than 2 bytes of data throws.
        UInt16 res = (UInt16)((Data[1] << 8) | Data[0]);
        if (res == 0) res = 23;
        return res;
      }
    }
}
