/*
 * Flags for paired sides. Both is Left | Right (3), FullyPaired is an alias of Both, and NONE is
 * an alias of None.
 */
using System;

namespace Model
{
    [Flags]
    public enum PairingConfiguration
    {
        None = 0,
        Left = 1,
        Right = 2,
        Both = Left | Right,
        FullyPaired = Both,
        NONE = None
    }
}
