/*
 * Decodes the first cached byte into two labelled flags, which GetVADevice and GetPasscodeEnabled
 * read, with a new BitVector built on every call.
 */
using Common;
using Common.Logging;

namespace BLE.HI.GN
{
	public class GNHIType : PlatformProperty
	{
		const int NB_OF_HI_TYPE_BITS = 2;
		static readonly string[] LABELS_FOR_TYPES = { "VA", "PC" };

		public BitVector GetHIType()
		{
			// Bit 0 is the VA flag and bit 1 is the passcode flag.
			if (Data != null && Data.Length > 0)
				return new BitVector(Data, NB_OF_HI_TYPE_BITS, LABELS_FOR_TYPES);

			// Null or empty data returns the unfilled two-bit vector instead of throwing.
			return new BitVector(NB_OF_HI_TYPE_BITS, LABELS_FOR_TYPES);
		}

		public bool GetVADevice()
		{
			return GetHIType()[0];
		}

		public bool GetPasscodeEnabled()
		{
			return GetHIType()[1];
		}

		public override string ToString()
		{
			return GetHIType().ToString();
		}
	}
}
