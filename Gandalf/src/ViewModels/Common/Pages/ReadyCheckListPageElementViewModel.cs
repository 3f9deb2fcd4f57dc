/*
 * Wraps a ready-check list as a page element that blocks navigation until every check reports OK.
 * It listens for the check's OK-state change to re-raise the navigation-blocking change. On
 * dispose it detaches, disposes and drops the check.
 */
using System;
namespace Gandalf.ViewModels.Common.Pages
{
    public class ReadyCheckListPageElementViewModel : PageElementViewModel
    {
        public ReadyCheckListPageElementViewModel(ReadyCheckListViewModel ErrorreadyCheck)
        {
            ErrorReadyCheck = ErrorreadyCheck;
            // A null check is accepted; the element then blocks navigation permanently.
            if (ErrorReadyCheck != null)
                ErrorReadyCheck.OkStateChanged += ReadyCheck_OkStateChanged;
        }

        private void ReadyCheck_OkStateChanged(object sender, EventArgs e)
        {
            OnBlocksNavigationChanged();
        }

        public override bool BlocksNavigation
        {
            get
            {
                // True when there is no check or when not all items are OK, for example after
                // Dispose has set the check to null.
                return !(ErrorReadyCheck?.IsAllOk ?? false);
            }
            // The value is always derived from the check, so assignments are ignored.
            set
            {
                // Do nothing.
            }
        }

        public ReadyCheckListViewModel ErrorReadyCheck { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The element owns the check: unsubscribing first keeps the handler from firing while
            // the check is disposed.
            if (disposing)
            {
                if (ErrorReadyCheck != null)
                {
                    ErrorReadyCheck.OkStateChanged -= ReadyCheck_OkStateChanged;
                    ErrorReadyCheck.Dispose();
                    ErrorReadyCheck = null;
                }
            }
        }
    }
}
