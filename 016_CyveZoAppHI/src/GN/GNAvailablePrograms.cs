using CyveZo.App.Common;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN {
    public class GNAvailablePrograms : ProgramMaskProperty {

        public BitVector GetAvailablePrograms() => GetProgramMask();
    }
}
