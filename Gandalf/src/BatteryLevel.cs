using System;

namespace Gandalf
{
    /// <summary>
    /// Levels run from 1 (Empty) to 10 (Full), with Half at 5. Zero and -1 mean no reading.
    /// </summary>
    public enum BatteryLevel
    {
        NotUsed = -1,
        NotConnected = 0,
        Empty = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Half = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
        Full = 10,
        // The level at or below which the charge shows as critical (a quarter).
        CriticalPerc25 = Level2
    }
}
