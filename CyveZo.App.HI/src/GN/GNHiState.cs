/*
 * Tracks seven labelled state bits of one byte, refreshed whenever Data is set, and exposes each
 * bit as a named bool.
 */
using System;
using System.Threading.Tasks;
using Common;

namespace BLE.HI.GN
{
	public class GNHiState : PlatformProperty
	{
		BitVector bitPattern =
			new BitVector(new byte[1], 7, new[]{
				"Host conn",
				"Charging",
				"Fit allow",
				"Streaming",
				"In DFU",
				"In charg.",
				"Maintenance"
		});

		public BitVector State
		{
			get
			{
				// Each access returns a new BitVector built from bitPattern, not the field itself.
				return new BitVector(bitPattern);
			}
		}

		public async Task<BitVector> ReadPattern()
		{
			await Read();
			return State;
		}

		public override byte[] Data
		{
			get
			{
				return base.Data;
			}
			internal set
			{
				// Only one-byte values refresh the bits; other values still reach base.Data while
				// bitPattern keeps its previous bits.
				if (value != null && value.Length == 1)
				{
					bitPattern.Wrap(value);
				}
				base.Data = value;
			}
		}

		public bool HostConnected => State[0];
		public bool InCharger => State[5];
		public bool IsCharging => State[1];
		public bool InMaintenance => State[6];
		public bool FittingEnabled => State[2];
		public bool StreamingAudio => State[3];
		public bool InDFUMode => State[4];


		public override string ToString()
		{
			return State.ToString();
		}
	}
}
