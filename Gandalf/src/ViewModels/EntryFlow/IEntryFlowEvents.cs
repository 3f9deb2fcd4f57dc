/*
 * Contract for the entry flow event relay: each event has a matching Raise method.
 */
using System;

namespace Gandalf.ViewModels.EntryFlow
{
    public interface IEntryFlowEvents
    {
        event EventHandler OnWillDisplayPairingDialog;
        void RaiseWillDisplayPairingDialog();

        event EventHandler OnRebootVideoOptionsViewModelWillClose;
        void RaiseRebootVideoOptionsViewModelWillClose();
    }
}
