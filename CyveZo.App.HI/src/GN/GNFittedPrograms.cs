/*
 * Exposes the fitted-programs mask from the base property as a BitVector.
 */
using Common;

namespace BLE.HI.GN
{
	public class GNFittedPrograms : ProgramMaskProperty
	{
		public BitVector GetFittedPrograms()
		{
			return GetProgramMask();
		}
	}
}
