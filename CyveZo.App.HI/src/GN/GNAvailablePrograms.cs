/*
 * Returns the base class's program mask as the available-programs bit vector.
 */
using Common;

namespace BLE.HI.GN {
    public class GNAvailablePrograms : ProgramMaskProperty {

        public BitVector GetAvailablePrograms() => GetProgramMask();
    }
}
