/*
 * Central pairing-flow contract. It exposes navigation events, an error reporter, a scanning
 * coordinator, a navigation manager and user data, plus flags for the flow's state.
 * ActivatePairingFlow starts the flow and PairingFlowCompleted signals its end.
 */
using Gandalf.PairingFlow.ErrorDetection;
using Gandalf.PairingFlow.Scanning;
using Model.Managers.Scanning;
using System;
using Gandalf.PairingFlow.ViewModels;

namespace Gandalf.PairingFlow.Interfaces
{
    public interface IPairingFlowManager
    {
        // **** EVENTS ****
        event EventHandler PairingFlowCompleted;

        // **** PROPERTIES ****
        IPairingFlowNavigationEvents FlowNavigationEvents { get; }
        IPairingFlowErrorReporter PairingFlowErrorReporter { get; }
        IPairingFlowUserData PairingFlowUserData { get; set; }
        IPairingFlowUserData PairingFlowUserDataSnapshot { get; }
        ScanningCoordinator ScanningCoordinator { get; }
        bool IsActivatePairingFlowRequested { get; }
        bool IsPairingFlowActive { get; }
        bool ShouldScan { get; }
        bool IsCreatingTrustedBond { get; }
        PairingFlowNavigationManager FlowNavigationManager { get; }

        // **** METHODS ****
        void ActivatePairingFlow();
        /// <summary>
        /// Works as a pair with RestorePairingFlowUserDataSnapshot: create fills
        /// PairingFlowUserDataSnapshot, and restore later puts it back into the settable
        /// PairingFlowUserData, so call create first.
        /// </summary>
        void CreatePairingFlowUserDataSnapshot();
        void RestorePairingFlowUserDataSnapshot();
    }
}
