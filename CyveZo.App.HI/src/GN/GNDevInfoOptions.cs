/*
 * Decodes the cached option bytes into eleven labelled flags, with one boolean getter per bit.
 * Each getter builds a fresh BitVector from Data on every call, and ToString prints that same
 * vector.
 */
using Common;

namespace BLE.HI.GN
{
	public class GNDevInfoOptions : PlatformProperty
	{
		const int NB_OF_OPTION_BITS = 11;

		/// <summary>
		/// The labels are padded to three characters so formatted columns line up.
		/// </summary>
		static readonly string[] LABELS_FOR_OPTIONS =
		{
			"VC ", "PB ", "DAI", "TC ", "PB2", "NAI", "FS ", "HS ", "LP ", "TSG", "AVC"
		};

		public BitVector GetDevInfoOptions()
		{
			// Any non-empty data is passed to BitVector; only the first 11 bits are labelled.
			if (Data != null && Data.Length > 0)
			{
				return new BitVector(Data, NB_OF_OPTION_BITS, LABELS_FOR_OPTIONS);
			}
			// With null or empty data, a vector built only from the bit count and labels is
			// returned instead of throwing.
			return new BitVector(NB_OF_OPTION_BITS, LABELS_FOR_OPTIONS);
		}

		public bool GetVC()
		{
			return GetDevInfoOptions()[0];
		}

		public bool GetPB()
		{
			return GetDevInfoOptions()[1];
		}

		public bool GetDAI()
		{
			return GetDevInfoOptions()[2];
		}

		/// <summary>
		/// GetPB reads bit 1, labelled PB, while GetPushButton below reads bit 4, labelled PB2.
		/// </summary>
		public bool GetTelecoil()
		{
			return GetDevInfoOptions()[3];
		}

		public bool GetPushButton()
		{
			return GetDevInfoOptions()[4];
		}

		public bool GetNotAnITE()
		{
			return GetDevInfoOptions()[5];
		}

		public bool GetFullShell()
		{
			return GetDevInfoOptions()[6];
		}

		public bool GetHalfShell()
		{
			return GetDevInfoOptions()[7];
		}

		public bool GetLowProfile()
		{
			return GetDevInfoOptions()[8];
		}

		public bool GetTSG()
		{
			return GetDevInfoOptions()[9];
		}

		public bool GetAnalogVolumeControl()
		{
			return GetDevInfoOptions()[10];
		}

		public override string ToString()
		{
			return GetDevInfoOptions().ToString();
		}
	}
}
