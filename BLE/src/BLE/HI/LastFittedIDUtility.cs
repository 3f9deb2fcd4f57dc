/*
 * Splits a 64-bit last-fitted ID into its high 32 bits and its low 32 bits, printed as four dotted
 * bytes, after correcting halves that arrive swapped.
 */
using System;

namespace BLE.HI
{
	public static class LastFittedIDUtility
	{
		private static ulong SwapDWordsIfNeeded(ulong lastFittedID)
		{
			if (lastFittedID != 0)
			{
				uint dword = (uint)(lastFittedID & 0xffffffff);
				// A low half inside this range marks swapped halves, so they are exchanged before
				// splitting.
				if (dword >= 1356998400 && dword <= 1735689600)
				{
					// We got the result in wrong byte order
					return ((lastFittedID & 0xffffffff) << 32) + (lastFittedID >> 32);
				}
			}
			return lastFittedID;
		}

		public static uint ExtractTimestampFromLastFittedID(ulong lastFittedID)
		{
			return (uint)(SwapDWordsIfNeeded(lastFittedID) >> 32);
		}

		public static string ExtractFSWVersionFromLastFittedID(ulong lastFittedID)
		{
			byte[] fsw = BitConverter.GetBytes((uint)(SwapDWordsIfNeeded(lastFittedID) & 0xffffffff));

			// On a little-endian machine the top byte sits at index 3, so 0x01020304 prints
			// 1.2.3.4.
			byte major = fsw[3];
			byte minor = fsw[2];
			byte build = fsw[1];
			byte revis = fsw[0];
			return String.Format("{0}.{1}.{2}.{3}", major, minor, build, revis);
		}

	}
}
