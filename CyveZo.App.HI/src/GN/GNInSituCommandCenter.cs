/*
 * Sends tone-test commands as little-endian byte records, either one command per write or several
 * joined into a single write.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common.Logging;

namespace BLE.HI.GN
{
	public class GNInSituCommandCenter: PlatformProperty
	{
		private static readonly ILogger _logger = LogProvider.LogManager.GetLogger<GNInSituCommandCenter>();

		const int CmdToneAmplitude = 4;
		const int CmdToneDuration = 5;
		const int CmdToneInvoke = 3;

		byte[] MakeFeature(int commandsId, int argument, int size = 1)
		{
			int standardBluetoothFeature = 0x8000;
			// Amplitude id 4 with argument 40 gives 0x8401, written as 01 84 28 00; an argument
			// keeps only its low 16 bits.
			int command = standardBluetoothFeature | commandsId << 8 | size;
			return new byte[] { (byte)(command & 0xFF), (byte)(command >> 8), (byte)(argument & 0xFF), (byte)(argument >> 8) };
		}

		byte[] MakeStandardFeature(int feautreID)
		{
			return new byte[] { (byte)(feautreID & 0xFF), (byte)(feautreID >> 8) };
		}

		public async Task SetAmplitude(int dbHL)
		{
			await Write(MakeFeature(CmdToneAmplitude, dbHL));
		}

		public async Task SetDuration(int duration)
		{
			await Write(MakeFeature(CmdToneDuration, duration));
		}

		public async Task StartTone()
		{
			await Write(MakeFeature(CmdToneInvoke, 1));
		}

		public async Task StartTone(int toneAmplitude, int duration, int frequency, int toneMode)
		{
			// One 16-byte write: frequency and tone mode take two bytes each, then duration,
			// amplitude and the start command take four bytes each.
			var a = MakeStandardFeature(frequency).Concat(MakeStandardFeature(toneMode))
				.Concat(MakeFeature(CmdToneDuration, duration))
				.Concat(MakeFeature(CmdToneAmplitude, toneAmplitude))
				.Concat(MakeFeature(CmdToneInvoke, 1)).
				ToArray();
			_logger.Info("Writes to insitu command {0}",
			 	BitConverter.ToString(a));
			await Write(a);
		}

		public async Task StopTone()
		{
			// Argument 0 stops the tone; 1 starts it.
			await Write(MakeFeature(CmdToneInvoke, 0));
		}
	}
}
