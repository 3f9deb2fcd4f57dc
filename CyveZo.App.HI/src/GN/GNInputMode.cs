/*
 * Holds one input-mode byte per program and prints them as labelled rows.
 */
using System;
using System.Linq;
using System.Text;
using Common;

namespace BLE.HI.GN
{
	public class GNInputMode: PlatformProperty
	{
        protected virtual int NB_OF_HI_PROGRAMS { get { return 11; } }

		private readonly string[] LABELS_FOR_PROGRAMS = new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };
		private readonly string[] LABELS_FOR_PROGRAMS_D = new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC" };

		public byte[] GetInputModes()
		{
			return Data;
		}

		public byte GetInputMode(byte programIndex)
		{
			// Null Data or an out-of-range index gives 0.
			if (Data != null && programIndex < Data.Length)
			{
				return Data[programIndex];
			}
			return 0;
		}

		private string FormatInputMode(byte programIndex, string[] labels)
		{
			byte index = GetInputMode(programIndex);
			// The value is right-aligned to width 3, e.g. "P1:  2".
			return String.Format("{0}:{1,3}",
				labels[programIndex],
				index.ToString());
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();

			// The label set depends on platform.InterfaceType: below 5 it uses all eleven labels,
			// otherwise the first nine.
			string[] labels = (int)platform.InterfaceType < 5 ? LABELS_FOR_PROGRAMS : LABELS_FOR_PROGRAMS_D;

			// The loop length comes from the label set, so NB_OF_HI_PROGRAMS only decides where
			// two-space separators go.
			for (byte i = 0; i < labels.Length; i++)
			{
				builder.Append(FormatInputMode(i, labels));
				// Rows break after P4, AP and SC.
				if (i == 3 || i == 5 || i == 8)
				{
					builder.Append("\n");
				}
				else
				if (i < (NB_OF_HI_PROGRAMS - 1))
				{
					builder.Append("  ");
				}
			}
			return builder.ToString();
		}
	}
}
