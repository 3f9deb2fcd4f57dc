/*
 * Page element that blocks navigation until its ready check reports everything OK. A null check is
 * replaced by a new ReadyCheckViewModel, and each OkStateChanged event re-announces
 * BlocksNavigation.
 */
using System;

namespace Gandalf.ViewModels.Common.Pages
{
    public class ReadyCheckPageElementViewModel : PageElementViewModel
    {
        public ReadyCheckPageElementViewModel(ReadyCheckViewModel readyCheck)
        {
            this.ReadyCheck = readyCheck ?? new ReadyCheckViewModel(null);
            this.ReadyCheck.OkStateChanged += this.ReadyCheck_OkStateChanged;
        }

        private void ReadyCheck_OkStateChanged(object sender, EventArgs e)
        {
            this.OnBlocksNavigationChanged();
        }

        public override bool BlocksNavigation
        {
            get => this.ReadyCheck == null || !this.ReadyCheck.IsAllOk;
            // The setter ignores assignments, so the value always follows the ready check.
            set { }
        }

        public ReadyCheckViewModel ReadyCheck { get; private set; }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing && this.ReadyCheck != null)
            {
                // The handler is removed before the check is disposed and cleared; a second
                // Dispose finds null and does nothing.
                this.ReadyCheck.OkStateChanged -= this.ReadyCheck_OkStateChanged;
                this.ReadyCheck.Dispose();
                this.ReadyCheck = null;
            }
        }
    }
}
