/*
 * Exposes the inherited program index selector under program-name getter and setter names, passing
 * the index straight through on read and write.
 */
using System;
using System.Threading.Tasks;

namespace BLE.HI.GN
{
    public class GNProgramNameSelector : ProgramIndexSelectorProperty
    {
        public byte GetProgramNameSelector()
        {
            return GetProgramIndexSelector();
        }

        public async Task SetProgramNameSelector(byte programIndex)
        {
            await SetProgramIndexSelector(programIndex);
        }
    }
}
