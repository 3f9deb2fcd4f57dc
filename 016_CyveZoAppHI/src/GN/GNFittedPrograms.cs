using CyveZo.App.Common;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
	public class GNFittedPrograms : ProgramMaskProperty
	{
		public BitVector GetFittedPrograms()
		{
			// Each set bit marks a fitted program.
			return GetProgramMask();
		}
	}
}
