/*
 * Flags naming which sides changed program; Left | Right combines to 3.
 */
using System;

namespace Gandalf.Classes
{
    [Flags]
    public enum SideDidProgramChange
    {
        None = 0,
        Left = 1,
        Right = 2
    }
}
