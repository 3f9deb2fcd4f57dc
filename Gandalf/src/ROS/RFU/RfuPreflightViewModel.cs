/*
 * Pre-installation check page of the firmware update flow. A ready-check list drives the footer:
 * while it refreshes only Cancel is shown; when every check passes, Continue is added, and
 * otherwise Retry. The list is given ProceedeToNextView as its callback. That method waits for any
 * open dialog to close and makes sure flow state data exists with this page as its launcher. It
 * then opens the install page with the flow ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Gandalf;
using Gandalf.Classes;
using Gandalf.Helpers;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core;
using MvvmCross.Core.ViewModels;
using Common.Statemachine.Runtime;
using Gandalf.ROS.RFU.States;
using Common.Logging;
using MvvmCross.Platform;
using Cloud;
using CyveZo.XPlatform.CloudCommonData;

namespace Gandalf.ROS.RFU
{
	[NavigationFlow(IsStartPage = true)]
	public class RfuPreflightViewModel : AbstractRfuPageViewModel
	{
		private ToolbarButtonViewModel cancelButton;
        private ToolbarButtonViewModel retryButton;
        private ToolbarButtonViewModel continueButton;
		

	
		public RfuPreflightViewModel()
		{
            this.cancelButton = this.CreateCancelButton();
            this.continueButton = this.CreateContinueButton<RfuInstallViewModel>();
            this.retryButton = this.CreateStartButton(_ => Retry(_), text: new StringsIds("RemoteOptimizationRFXInstallationRetryButtonText"));
            // The footer and the page elements are shared with the ready-check list, and
            // ProceedeToNextView is handed to it as the proceed callback.
            ErrorReadyCheck = new ReadyCheckListViewModel(Footer, ProceedeToNextView, PageElements);
            ErrorReadyCheck.OkStateChanged += ReadyCheck_OkStateChanged;
            // Only Cancel is added here; Continue and Retry are added later by
            // ReadyCheck_OkStateChanged.
            this.Footer.AddButton(this.cancelButton);
        }

        protected override void OnInitComplete()
        {
            base.OnInitComplete();

            // Once installation has started, the check list is set to allow a disconnected state.
            if (this.StateData != null && this.StateData.InstallationStarted)
            {
                this.ErrorReadyCheck.AllowDisconnected = true;
            }

			this.Refresh();
		}
        
		
		protected override string LeaveView()
		{
			// The current ready-check reason is appended to the view name.
			return "InstallingRFUPreCheckScreen" + ErrorReadyCheck.GetReadyCheckReason();
		}

        protected override Task<PageElementViewModel[]> CreateItems()
        {
            return Task.FromResult(this.PageElements.ToArray());
        }


        public ReadyCheckListViewModel ErrorReadyCheck { get; private set; }

		void Refresh()
		{
			ErrorReadyCheck.Refresh();
		}

        /// <summary>
        /// Each guard below returns without navigating; an open dialog defers the call until
        /// IsDisplayingDialogChanged fires.
        /// </summary>
        private void ProceedeToNextView() 
		{
            if (this.IsDisplayingDialog)
            {
                this.IsDisplayingDialogChanged += this.IsDisplayingDialogChangedHandler;
                return;
            }

            if (this.NavigationBlocked)
            {
                return;
            }

            if (StateDataManager == null)
            {
                return;
            }

            // Missing state data starts a new flow under a fresh Guid; existing state data and an
            // existing launcher are kept.
            if (this.StateData == null)
            {
                this.StateData = StateDataManager.StartNew(Guid.NewGuid());
            }
            if (this.StateData.Launcher == null)
            {
                this.StateData.Launcher = this;
            }

			NavigationWillOccur();

            // NavigationWillOccur runs first, then the install page is opened with the flow ID of
            // this state data.
            this.ShowViewModel<RfuInstallViewModel>(new PageViewModelInitArguments() {FlowId = this.StateData.Id});
		}
        
        /// <summary>
        /// Removes Retry from the footer and reruns the checks.
        /// </summary>
        void Retry(PageViewModelBase model)
		{

            this.Footer.ButtonList.Remove(retryButton);

            ErrorReadyCheck.Refresh();
        }

        void IsDisplayingDialogChangedHandler(object sender, EventArgs e)
        {
            // Unsubscribing first makes the handler fire once per deferral; if a dialog is still
            // open, ProceedeToNextView subscribes it again.
            this.IsDisplayingDialogChanged -= this.IsDisplayingDialogChangedHandler;
            this.ProceedeToNextView();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Unhooks the handler and drops the list, so its state changes no longer reach
                // this page.
                if (this.ErrorReadyCheck != null)
                {
                    this.ErrorReadyCheck.OkStateChanged -= ReadyCheck_OkStateChanged;
                    this.ErrorReadyCheck = null;
                }
            }
        }

		private void ReadyCheck_OkStateChanged(object sender, EventArgs e)
		{
			if (ErrorReadyCheck.IsRefreshing)
			{
                this.Footer.ButtonList.Reload(this.cancelButton);
			}
			else
			{
				// Example: if every check passes, the footer shows Cancel and Continue; if any
				// check fails, it shows Cancel and Retry.
				ToolbarButtonViewModel additional = ErrorReadyCheck.IsAllOk ? continueButton : retryButton;

                this.Footer.ButtonList.Reload(this.cancelButton, additional);
			}
		}
    
	}
}
