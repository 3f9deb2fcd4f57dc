/*
 * Reads and writes the active streaming slot as one raw byte.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using BLE;
using Common;

namespace BLE.HI.GN
{
	public class GNCurrentActiveStreamProgram : PlatformProperty
	{
		private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNCurrentActiveStreamProgram>();

		public int GetCurrentActiveStreamer()
		{
			if (Data != null && Data.Length == 1)
			{
				var slot = (int)Data[0];
				 _logger.Trace(string.Format("Active streamer slot- {0}",
				 	slot));
				return slot;
			}
			_logger.Trace("No active streamer slot found");
			// -1 stands for null Data or any length other than one byte.
			return -1;
		}

		public async Task SetCurrentStreamSource(int slot)
		{
			// In an unchecked context the cast keeps only the low byte, e.g. slot 257 is written
			// as 1.
			var data = new byte[] {
				(byte)slot
			};
			_logger.Trace(string.Format("Set active streamer slot to- {0}",
				data[0]));
			await Write(data);
		}
	}
}
