using System.ComponentModel;

namespace Model {

    /// <summary>
    /// The hearing system before and after the current hearing system changed.
    /// </summary>
    public class HearingSystemChangedEventArgs : System.EventArgs
    {
        public HearingSystemChangedEventArgs(IHearingSystem oldSystem, IHearingSystem newSystem)
        {
            OldSystem = oldSystem;
            NewSystem = newSystem;
        }

        public IHearingSystem OldSystem { get; }

        public IHearingSystem NewSystem { get; }
    }

    /// <summary>
    /// Gives both the old and new system so handlers can detach from the old one.
    /// </summary>
    public delegate void CurrentHearingSystemChanged(IHearingSystem oldHearingSystem, IHearingSystem newHearingSystem);

    /// <summary>
    /// Interface that provides access to hearing systems connected using Bluetooth Low Energy.
    /// </summary>
    public interface IHearingModel : INotifyPropertyChanged
    {

        event CurrentHearingSystemChanged CurrentHearingSystemChanged;
        event System.EventHandler<HearingSystemChangedEventArgs> HearingSystemChanged;

        /// <summary>
        /// Tells a real device apart from other runtimes.
        /// </summary>
        bool RunningInDevice { get; }

        bool RunningOnDroid { get; }

        /// <summary>
        /// Gets the 'current' hearing system, this aggregated system object is based on the individual 'systems' with the best connection state.
        /// It is usually HearingSystemProxyObserver that actually returns the most updated object, given its role as a proxy for the inner systems.
        /// </summary>
        IHearingSystem CurrentHearingSystem { get; }

        /// <summary>
        /// Gets the 'live' hearing system, 
        /// this is the aggregated system based on the actual data, here the HI instances should always be the ones with the best connection state.
        /// In opposition to CurrentHearingSystem, this one is pure, but unstable, and CurrentHearingSystem should be used for most use cases.
        /// </summary>
        IHearingSystem LiveHearingSystem { get; }

        /// <summary>
        /// Gets or sets if the fitting software is in demo mode
        /// </summary>
        bool DemoMode { get; set; }

        /// <summary>
        /// Gets a HearingInstrumentCheckerFactory (singleton) - usable for BLE based HI checking
        /// </summary>
        Common.ICreator<HearingInstrumentCheckerBase> HearingInstrumentCheckerFactory { get; }
    }

}
