/*
 * Sends a caller-built reset command and reads the device's reply, which is taken as the first
 * byte of the cached data.
 */
using System;
using System.Threading.Tasks;
using Common.Logging;
using Common;

namespace BLE.HI.GN
{
	public class GNFactoryReset : PlatformProperty
	{
		private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNFactoryReset>();

		public async Task InitiateFactoryReset(byte[] factoryResetCommand)
		{
			await Write(factoryResetCommand);
		}

		public int GetFactoryResetResponse()
		{
			// Assumes a non-empty array; an empty one throws IndexOutOfRangeException.
			if (Data != null)
			{
				_logger.Trace(string.Format("Factory reset notification - {0}",
					Data[0]));
				return Data[0];
			}
			// Null data returns 0, which callers cannot tell apart from a reply byte of 0.
			return 0;
		}
	}
}
