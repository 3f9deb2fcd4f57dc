/*
 * Decodes a two-byte record into a brand id and a receiver configuration and prints both with
 * readable names.
 */
namespace BLE.HI.GN
{
	public class GNDevInfoBrandID : PlatformProperty
	{
		public byte GetBrandId()
		{
			if (Data != null && Data.Length >= 1)
			{
				return Data[0];
			}
			// Missing data gives 0, which ToString shows under the name for brand id 0.
			return 0;
		}

		public int GetReceiverConfiguration()
		{
			if (Data != null && Data.Length >= 2)
			{
				// The stored value is one-based: raw 1 gives 0 (NormalPowerClosed) and raw 0 gives
				// -1 (Unknown).
				return Data[1] - 1;
			}
			// Fewer than two bytes also gives 0, printed as NormalPowerClosed, the same as raw 1.
			return 0;
		}

		public override string ToString()
		{
			string brandStr = "";

			switch (GetBrandId())
			{
				case 0:
					brandStr = "GNHearing";
					break;
				case 1:
					brandStr = "CyveZo";
					break;
				case 2:
					brandStr = "Obrirex";
					break;
				case 3:
					brandStr = "Fenvora";
					break;
				case 4:
					brandStr = "CochlearCbas";
					break;
				case 5:
					brandStr = "CochlearCil";
					break;
				default:
					brandStr = "Unknown";
					break;
			}

			string receiverStr = "";
			switch (GetReceiverConfiguration())
			{
				case -1:
					receiverStr = "Unknown";
					break;
				case 0:
					receiverStr = "NormalPowerClosed";
					break;
				case 1:
					receiverStr = "NormalPowerOpen";
					break;
				case 2:
					receiverStr = "HighPowerOpen";
					break;
				case 3:
					receiverStr = "HighPowerClosed";
					break;
				case 4:
					receiverStr = "LowPowerLowNoiseClosed";
					break;
				case 5:
					receiverStr = "LowPowerLowNoiseOpen";
					break;
				case 6:
					receiverStr = "ExtendedBandWidthClosed";
					break;
				case 7:
					receiverStr = "ExtendedBandWidthOpen";
					break;
				default:
					receiverStr = "Unknown";
					break;
			}

			// Two lines of "value - name"; e.g. Data {7, 3} gives "7 - Unknown" and then "2 -
			// HighPowerOpen".
			return GetBrandId().ToString() + " - " + brandStr + "\n" + GetReceiverConfiguration().ToString() + " - " + receiverStr;
		}
	}
}
