/*
 * Pairs a HiSide with an error state. Both stay settable after construction.
 */
using Newtonsoft.Json;

namespace Gandalf.Classes
{
    public class RieStatus
    {
        public RieErrorSide HiSide { get; set; }
        public RieErrorState ErrorState { get; set; }

        public RieStatus(RieErrorSide hiSide, RieErrorState errorState)
        {
            HiSide = hiSide;
            ErrorState = errorState;
        }
    }
}
