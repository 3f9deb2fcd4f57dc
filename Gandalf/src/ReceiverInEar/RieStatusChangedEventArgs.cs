namespace Gandalf.ReceiverInEar
{
    using System;
    using Model;

    /// <summary>
    /// Event arguments for when the RIE has changed.
    /// </summary>
    public class RieStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets which instrument was changed.
        /// </summary>
        public IHearingInstrument HearingInstrument { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="hearingInstrument"></param>
        public RieStatusChangedEventArgs(IHearingInstrument hearingInstrument)
        {
            // The instrument that changed; it can be null because the constructor does no check.
            HearingInstrument = hearingInstrument;
        }
    }
}
