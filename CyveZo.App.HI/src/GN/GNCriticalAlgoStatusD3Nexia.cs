/*
 * Uses four programs, so Data must be 8 bytes and ToString prints four rows.
 */
using Common;

namespace BLE.HI.GN
{
	public class GNCriticalAlgoStatusD3Nexia: GNCriticalAlgoStatus
	{
        protected override int NB_OF_HI_PROGRAMS { get { return 4; } }
	}
}
