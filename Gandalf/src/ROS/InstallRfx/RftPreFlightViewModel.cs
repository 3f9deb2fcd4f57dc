/*
 * Shows the pre-flight page of the RFT install flow. A ReadyCheckListViewModel checks readiness
 * and calls ProceedeToNextView once ready. Proceeding waits while a dialog is showing and stops if
 * navigation is blocked. Otherwise it disposes the checker and opens InstallationViewModel with
 * the same flow id. CreateItems returns the PageElements collection that the checker was given.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Pages;
using MvvmCross.Core.ViewModels;

using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ROS.InstallRfx
{
    [NavigationFlow(true)]
    public class RftPreFlightViewModel : RfxPageViewModel
    {
        public RftPreFlightViewModel() : base(false)
        {
            Footer.AddButton(CreateCancelButton(Alignment.Right));
            // The checker receives the footer, the callback to run when ready, and the same
            // PageElements collection that CreateItems later copies.
            ErrorReadyCheck = new ReadyCheckListViewModel(Footer, ProceedeToNextView, PageElements);

            // The field's value is copied once here; later changes to the field do not update
            // IsLoading.
            IsLoading = this.isLoadingData;
            Tracker.NavigationEvent().NavigatedTo(ViewType.RFTPreFlight);

            Refresh();
        }

        public ReadyCheckListViewModel ErrorReadyCheck { get; private set; }

        public bool IsLoading { get; set; }

        private void Refresh()
        {
            ErrorReadyCheck.Refresh();
        }

        protected override string LeaveView()
        {
            return "CheckingIfReady";
        }

        private void ProceedeToNextView()
        {
            // While a dialog is shown, navigation is deferred. The handler retries after the
            // dialog state changes, and re-subscribes if a dialog is still showing then.
            if (IsDisplayingDialog)
            {
                IsDisplayingDialogChanged += IsDisplayingDialogChangedHandler;
                return;
            }

            if (NavigationBlocked)
            {
                return;
            }

            // The checker is disposed and cleared here, so the later Dispose finds it null and
            // skips it.
            NavigationWillOccur();

            // Passing the current flow id lets the installation page continue with the same state
            // data.
            ShowViewModel<InstallationViewModel>(new PageViewModelInitArguments()
            {
                FlowId = StateData.Id
            });
        }

        protected override void NavigationWillOccur()
        {
            if (ErrorReadyCheck != null)
            {
                ErrorReadyCheck.Dispose();
                ErrorReadyCheck = null;
            }
        }

        void IsDisplayingDialogChangedHandler(object sender, EventArgs e)
        {
            // Unsubscribing first makes each subscription fire at most once.
            IsDisplayingDialogChanged -= IsDisplayingDialogChangedHandler;
            ProceedeToNextView();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Disposing an element also clears PageElements, so a second call skips the loop.
            if (disposing)
            {
                if (ErrorReadyCheck != null)
                {
                    ErrorReadyCheck.Dispose();
                    ErrorReadyCheck = null;
                }

                if (PageElements != null)
                {
                    foreach (var item in this.Elements)
                    {
                        item.Dispose();
                    }
                    PageElements = null;
                }
            }
        }

		protected override Task<PageElementViewModel[]> CreateItems()
		{
			// Returns a snapshot array of the current elements.
			return Task.FromResult(PageElements.ToArray());
		}
	}
}
