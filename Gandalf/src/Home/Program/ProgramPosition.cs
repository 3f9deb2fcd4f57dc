using Model;

namespace Gandalf.Home.Program
{
    /// <summary>
    /// The program slots whose programs the instruments choose by themselves: the wireless
    /// automatic program and the automatic phone program. The model knows no automatic tinnitus
    /// slot, so that one stands on None, which no program holds.
    /// </summary>
    public enum ProgramPosition
    {
        Auto = ProgramIndex.WirelessAuto,
        AutoPhone = ProgramIndex.AutoPhone,
        AutoTinnitus = ProgramIndex.None
    }
}
