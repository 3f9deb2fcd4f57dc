/*
 * Contract for the component that discovers, connects and trust-bonds hearing instruments.
 * Discovery state, discovery progress and trusted bond phase are exposed as properties with
 * matching events. Callers steer it through suspend and resume pairs, reset, forget, and the
 * methods that trigger or cancel discovery.
 */
using System;
using System.Threading.Tasks;
using CyveZo.App.HI;
using CyveZo.App.BLE;

namespace CyveZo.App.Model
{

	public interface IConnectionManager
	{
		#region Event

		event DiscoverStateChanged DiscoverStateChanged;
		event DiscoverProgressChanged DiscoverProgressChanged;
		event TrustedBondPhaseChanged TrustedBondPhaseChanged;
		event TrustedBondRequired TrustedBondRequired;
		event TrustedConnectionLost TrustedConnectionLost;
		event EventHandler<IBLEDevice> BleDeviceConnectionTimeoutEvent;
		event AuthenticationError AuthenticationError;
		event BLEDeviceError BLEDeviceError;

		#endregion

		#region Properties

		ConnectionManagerDiscoverState DiscoverState { get; }
		ConnectionManagerDiscoverIdleStatus DiscoverIdleStatus { get; }
		double DiscoverProgress { get; }
		HearingSystemDescriptor HearingSystemDescriptor { get; }
		ConnectionManagerTrustedBondPhase TrustedBondPhase { get; }

		/// <summary>
		/// A settable delegate property rather than an event, so assigning it replaces any earlier
		/// handler instead of adding one.
		/// </summary>
		PasscodeRequired OnPasscodeRequired { get; set; }

		bool Enabled { get; set; }

		#endregion

		#region Methods

		bool AnyHearingInstrumentsPairedAtOSLevel();

		Task DisableConnections();

		Task ResumeConnections();

        void SuspendDiscovery();

        void ResumeDiscovery();

        /// <summary>
        /// Pairs with ResumeConnectionManager, whose startPoll parameter defaults to true; the doc
        /// comment there requires the two to be used together.
        /// </summary>
        void SuspendConnectionManager();

        /// <summary>
        /// starts poll timer. must be used in conjunction with suspend timer.
        /// </summary>
        void ResumeConnectionManager(bool startPoll=true);

		/// <summary>
		/// Reset
		/// </summary>
		/// <param name="descriptorState">Descriptor state.</param>
		/// <param name="discoverState">Discover state.</param>
		Task Reset(bool descriptorState, bool discoverState);

        /// <param name="force">disconnect all and terminate everything</param>
        void ForgetSystem(bool force=false);

        /// <summary>
        /// The seeded ids are optional and independent, so a caller can seed one side only;
        /// CancelDiscoveryAttempt is the matching stop.
        /// </summary>
        void TriggerDiscoveryAttempt(
            bool retryIfNoPairedHIsFound = false,
            Guid? seededDeviceIdLeft = null,
            Guid? seededDeviceIdRight = null);

        void CancelDiscoveryAttempt();

        Task DisconnectAsync();

        IHIPlatformBinding GetHIPlatformBindingForHI(IHearingInstrument hearingInstrument);

        void ClearTrustedBondInformation();

        /// <summary>
        /// The result is nullable, so callers must handle an id that has no stored bond
        /// information.
        /// </summary>
        TrustedBondInformation? GetTrustedBondInformation(Guid uuid);
        #endregion
    }
}
