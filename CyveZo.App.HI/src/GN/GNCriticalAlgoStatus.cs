/*
 * Decodes critical-algorithm status flags, two bytes per program, into labelled BitVectors and
 * prints them as a table. GetCriticalAlgoStatus does the decoding. Each named getter reads one bit
 * of its result, and ToString calls it once per program. NB_OF_HI_PROGRAMS is virtual, so a
 * subclass changes both the expected Data length and the number of rows.
 */
using System;
using System.Linq;
using System.Text;
using Common;

namespace BLE.HI.GN
{
	public class GNCriticalAlgoStatus: PlatformProperty
	{
        const int NB_OF_STATUS_BITS = 8;
        /// <summary>
        /// Data must be exactly twice this many bytes, e.g. 22 here, or decoding falls back.
        /// </summary>
        protected virtual int NB_OF_HI_PROGRAMS { get { return 11; } }

		private readonly string[] LABELS_FOR_PROGRAMS = new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };
		private readonly string[] LABELS_FOR_STATUS_BITS = new string[]
		{ "TSG", "SAT", "FRQ", "E2V", "TIM", "GAI", "E2P", "EXB" };

		public BitVector GetCriticalAlgoStatus(byte programIndex)
		{
			if (Data != null && Data.Length == (NB_OF_HI_PROGRAMS * 2) && programIndex < NB_OF_HI_PROGRAMS)
			{
				// Only the first byte of each program's pair is decoded; for programIndex 3 that
				// is Data[6], and Data[7] is ignored.
				BitVector readingStatus = new BitVector(Data.Skip(programIndex * 2).Take(1).ToArray(),
					NB_OF_STATUS_BITS, LABELS_FOR_STATUS_BITS);
				return readingStatus;
			}
			// Null Data, a wrong length or an out-of-range index give a BitVector built without
			// data instead of throwing.
			return new BitVector(NB_OF_STATUS_BITS, LABELS_FOR_STATUS_BITS);
		}

		public bool GetTSGEnabled(byte programIndex)
		{
			// Getter bit positions follow LABELS_FOR_STATUS_BITS order, from bit 0 (TSG) to bit 7
			// (EXB).
			return GetCriticalAlgoStatus(programIndex)[0];
		}

		public bool GetSatisfyEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[1];
		}

		public bool GetFrequencyLoweringEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[2];
		}

		public bool GetE2EVolumeSyncEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[3];
		}

		public bool GetTimerEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[4];
		}

		public bool GetIPhoneGainHandlerEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[5];
		}

		public bool GetE2EProgramSyncEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[6];
		}

		public bool GetExtendedBandwidthEnabled(byte programIndex)
		{
			return GetCriticalAlgoStatus(programIndex)[7];
		}

		private string FormatCriticalAlgoStatus(byte programIndex)
		{
			// Only the second line of the BitVector text is kept, so that text must contain a
			// newline; ToString prints the label header once itself.
			var split = GetCriticalAlgoStatus(programIndex).ToString().Split('\n');
			return String.Format("{0}:{1}",
				LABELS_FOR_PROGRAMS[programIndex],
                split[1]);
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append("    ");

			for (byte i = 0; i < NB_OF_STATUS_BITS; i++)
			{
				builder.Append(LABELS_FOR_STATUS_BITS[i]);
				if (i < (NB_OF_STATUS_BITS - 1))
				{
					builder.Append(" ");
				}
			}
			builder.Append("\n");

			// One row per program, separated by newlines with none after the last.
			for (byte i = 0; i < NB_OF_HI_PROGRAMS; i++)
			{
				builder.Append(FormatCriticalAlgoStatus(i));
				if (i < (NB_OF_HI_PROGRAMS - 1))
				{
					builder.Append("\n");
				}
			}

			return builder.ToString();
		}
	}
}
