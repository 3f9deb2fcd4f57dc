/*
 * Byte-array property for a network ID, with helpers that read bytes as a big-endian number and
 * pack that number into a 32-bit ID.
 */
using System;
using System.Linq;

[assembly: CLSCompliant(true)]
namespace BLE.HI
{
	public class NetworkIDProperty : ByteArrayProperty
  {
  	public string GetNetworkID()
    {
      return GetByteArray();
    }

		public bool IsSet { 
			get { 
				// True when any byte is nonzero; null, empty or all-zero data counts as unset.
				if (Data != null && Data.Length > 0) {
					foreach (var d in Data) {
						if (d != 0) {
							return true;
						}
					}
				}
				return false;
			} 
		}

    public virtual ulong ToLong()
    {
			return ToLong(Data);
    }

		public static ulong ToLong(byte[] bytes){
			ulong val = 0;
			if (bytes != null) {
				for (int i = 0; i < bytes.Length; i++) {
					// The first byte is most significant: {0x01, 0x02} gives 0x0102, which is 258.
					val |= ((ulong)bytes [i]) << (8 * (bytes.Length - 1 - i));
				}
			}
			return val;
		}

		public static uint ReversedNetworkId(byte[] networkBytes){
			ulong networkAddress = ToLong (networkBytes);
			byte[] bytes = BitConverter.GetBytes(FromNetworkAddress(networkAddress)).Reverse().ToArray();

			return BitConverter.ToUInt32(bytes, 0);
		}

		public static uint FromNetworkAddress(ulong lea)
		{
			if (lea != 0)
			{
				uint val = 0;
				for (int i = 0; i < 7; i++) // 7 characters								  
				{
					val <<= 5;
					// Takes seven bytes from the least significant up, subtracts 48 from each,
					// keeps five bits and appends them; zero input returns zero and skips the
					// final XOR.
					val |= ((uint)((lea >> (i * 8)) & 0xff) - 48) & 0x1f;
				}
				return val ^ 0x474E5253;
			}
			else
				return 0;
		}
	}
}
