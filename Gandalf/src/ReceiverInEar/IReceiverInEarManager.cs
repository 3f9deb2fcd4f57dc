using System;
using Gandalf.Classes;
using Model;

namespace Gandalf.ReceiverInEar
{
    /// <summary>
    /// The receiver-in-ear status of the current hearing system: one combined status, raised when
    /// it changes, and the raw receiver data of each instrument as it arrives.
    /// </summary>
    public interface IReceiverInEarManager
    {
        RieStatus CurrentRieStatus { get; }

        event EventHandler<RieStatusChangedEventArgs> RieStatusChanged;

        event EventHandler<RieDataChangedEventArgs> RieDataChanged;

        IHearingInstrument HiLeft { get; }

        IHearingInstrument HiRight { get; }
    }
}
