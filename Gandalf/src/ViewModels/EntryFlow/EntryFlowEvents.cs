/*
 * Relays two entry flow moments, showing the pairing dialog and closing the reboot video options
 * screen, as plain .NET events raised through the Raise methods.
 */
using System;

namespace Gandalf.ViewModels.EntryFlow
{
    public class EntryFlowEvents : IEntryFlowEvents
    {
        #region Constructors

        public EntryFlowEvents()
        {
        }
        #endregion

        #region IEntryFlowEvents
        public event EventHandler OnWillDisplayPairingDialog;

        public event EventHandler OnRebootVideoOptionsViewModelWillClose;

        public void RaiseRebootVideoOptionsViewModelWillClose()
        {
            // With no subscribers the null-conditional call makes raising a no-op.
            OnRebootVideoOptionsViewModelWillClose?.Invoke(this, new EventArgs());
        }

        public void RaiseWillDisplayPairingDialog()
        {
            OnWillDisplayPairingDialog?.Invoke(this, new EventArgs());
        }
        #endregion
    }
}
