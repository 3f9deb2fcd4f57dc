/*
 * Deletes a streamer bonding by writing its address and reports the outcome as a bool.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;

namespace BLE.HI.GN
{
	public class GNDeleteStreamerBonding : PlatformProperty
	{
		private static readonly ILogger logger = LogProvider.LogManager.GetLogger<GNDeleteStreamerBonding>();
		public async Task<bool> DeleteStreamer(byte[] streamerAddress)
		{
			try
			{
				await Write(streamerAddress);
				return true;
			}
			catch(Exception exc)
			{
				// Any exception from the write is logged with the address in hex and turned into
				// false instead of propagating.
				logger.Error(exc, "Failed to delete streamer bonding for bluetooth address {0}",
					BitConverter.ToString(streamerAddress));
				return false;
			}
		}
	}
}
