/*
 * Maps the model's hearing instrument side onto the cloud Earside value.
 */
using System;
using Cloud;

namespace Gandalf
{
    public static class HearingInstrumentSideExtensions
    {
        public static Earside ToEarSide(this Model.HearingInstrumentSide side)
        {
            switch (side)
            {
                case Model.HearingInstrumentSide.Left:
                    return Earside.LeftEar;

                case Model.HearingInstrumentSide.Right:
                    return Earside.RightEar;

                // Only Left and Right are mapped; any other value, such as an undefined integer
                // cast to the enum, throws ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
