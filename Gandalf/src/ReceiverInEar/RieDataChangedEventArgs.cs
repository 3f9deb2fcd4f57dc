/*
 * Carries the hearing instrument that a RieDataChanged event concerns; RieCloudUpdater starts an
 * upload pass for it.
 */
namespace Gandalf.ReceiverInEar
{
    using Model;

    public class RieDataChangedEventArgs
    {
        public IHearingInstrument HearingInstrument { get; private set; }

        public RieDataChangedEventArgs(IHearingInstrument hearingInstrument)
        {
            HearingInstrument = hearingInstrument;
        }
    }
}
