/*
 * Bit flags for the sides whose program changed; Left | Right (0x03) means both sides changed.
 */
using System;

namespace Gandalf.Managers.ProgramManager
{
        [Flags]
        public enum SideDidProgramChange
        {
            None = 0x00,
            Left = 0x01,
            Right = 0x02
        }
}
