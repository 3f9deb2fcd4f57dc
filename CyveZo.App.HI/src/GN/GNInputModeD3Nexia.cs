/*
 * Lowers NB_OF_HI_PROGRAMS to 4, which changes only where ToString places separators.
 */
using Common;

namespace BLE.HI.GN
{
	public class GNInputModeD3Nexia : GNInputMode
	{
        protected override int NB_OF_HI_PROGRAMS { get { return 4; } }
	}
}
