using System;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using RSR = Gandalf.ROS.RSR;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Newtonsoft.Json;
using MvvmCross.Platform;

namespace Gandalf.ROS.Common
{
    /// <summary>
    /// Base class for views that are part of the RIC.
    /// </summary>
    public abstract class RfxPageViewModel : ROSPageViewModel<RfxFlowManager, RfxFlowStateData>
    {
        /// <summary>
        /// Initializes a new instance of the RfxPageViewModel class with a cancel button.
        /// </summary>
        public RfxPageViewModel() : this(true) { }

        /// <summary>
        /// Initializes a new instance of the RfxPageViewModel.
        /// </summary>
        /// <param name="createCancelButton">Set to true is cancel button should be added</param>
        protected RfxPageViewModel(bool createCancelButton)
        {
            // The cancel button is added before the wizard status is created, so it sits first in
            // the footer's button list.
            if (createCancelButton)
            {
                this.Footer.AddButton(CreateCancelButton(Alignment.Right));
            }
            // Every page in this flow gets a five-step wizard status; the title set later goes
            // into it when it already has title text.
            this.WizardStatusViewModel = WizardStatusViewModelFactory.Create(5, "progress_1", true);
        }

        protected override void OnInitComplete()
        {
            // The title is chosen only after init, because it depends on StateData, which may not
            // be set when the constructor runs.
            base.OnInitComplete();

            this.SetAutomaticTitle();
        }

        /// <summary>
        /// Sets the value of the Title property based on the PageViewModelAction selected in the RFT.
        /// </summary>
        protected virtual void SetAutomaticTitle()
        {
            StringsIds title;
            // Any action other than Apply or the default value counts as a restore and gets the
            // restore title; a null StateData falls back to the prepare title.
            if (this.StateData != null && this.StateData.Action != PageViewModelAction.Apply && this.StateData.Action != default(PageViewModelAction)) // Special case for Restore, until their order has been updated to match the compare flow.
            {
                title = new StringsIds("RFTRestoreTitle");
            }
            else
            {
                title = new StringsIds("RemoteOptimizationRFXInstallationTitlePrepare");
            }
            SetTitle(title);
        }

        /// <summary>
        /// Sets the title, performing the animations in connection to it if needed.
        /// </summary>
        /// <param name="title">Id for the new title</param>
        private void SetTitle(StringsIds title)
        {
            // The title goes into the wizard status only when that already shows a title text;
            // otherwise the page's own Title is used.
            if (this.WizardStatusViewModel != null && this.WizardStatusViewModel.Title?.Text != null)
            {
                // The lambda defers serialization, so the JSON is built only when trace output
                // asks for it.
                logger.Trace("WizardStatusViewModel BEFORE update: {0}", () => JsonConvert.SerializeObject(this.WizardStatusViewModel));
                this.WizardStatusViewModel.Title = this.CreateTitle(title);
                logger.Trace("WizardStatusViewModel AFTER update: {0}", () => JsonConvert.SerializeObject(this.WizardStatusViewModel));
            }
            else
            {
                logger.Trace("WizardStatusViewModel not updated, setting title directly");
                this.Title = this.CreateTitle(title);
            }
        }

        /// <summary>
        /// Gets the CyveZo Remote Tuning cache and the RSR cache.
        /// </summary>
        protected RftCache RftCache => ROSCacheHelper.RftCache;
        protected RsrCache RsrCache => ROSCacheHelper.RsrCache;
        protected RSR.RsrRequestCache RsrRequestCache => ROSCacheHelper.RsrRequestCache;

        /// <summary>
        /// When cancel button is pressed in the flow will return to MyRequest screen unless the view model was created not via the flow.
        /// </summary>
        protected override void CancelFlow()
        {
            // A null StateData means this page was opened without the flow, so only tracking and
            // the base cancel run.
            if (this.StateData != null)
            {
                var leavescreen = LeaveView();
                // LeaveView may return an empty string to skip the leave event.
                if (leavescreen != string.Empty)
                {
                    this.Tracker.RSREvent().FineTuningInstalled(this.GetStateDataAction(), leavescreen, "Leave", "N/A");
                }

                this.NavigationWillOccur();

                // The flow returns to the page that launched it when one is recorded; otherwise
                // only this page closes.
                if (this.StateData.Launcher != null)
                {
                    this.Close(this.StateData.Launcher);
                }
                else
                {
                    this.Close(this);
                }

                // The state data is closed and disposed only after navigation, since Close still
                // reads Launcher from it.
                this.StateDataManager = null;
                this.StateData.HandleFlowClosed();
                this.StateData.Dispose();                //NOTE: Cleanup on closing.
                this.StateData = null;

                var nav = Mvx.GetSingleton<INavigationFlowManager>() as AutoNavigationFlowManager;
                // Unhooking stops the wizard status from following step changes after the flow
                // ends; this cast assumes the registered navigation manager is an
                // AutoNavigationFlowManager.
                nav.CurrentStepChanged -= this.WizardStatusViewModel.OnCurrentStepChanged;

                RfxFlowManager.RfxListViewModel?.HandleRftInstallationCompleted();
                try
                {
                    // A failure to resolve the flow manager is logged and does not stop the
                    // cancel.
                    Mvx.GetSingleton<RfxFlowManager>().Clear();
                }
                catch (Exception e)
                {
                    logger.Error(e, "Falied to get MVX singleton RfxFlowManager when cancelling flow");
                }
            }
            else // to handle analytics for the flows that are not opened through user click but flowmanager.
            {
                this.Tracker.RSREvent().FineTuningInstalled(this.GetStateDataAction(), "MyRequest", "Leave", "N/A");
                base.CancelFlow();
            }
        }

        protected string GetStateDataAction()
        {
            // Any action not listed below, including a null StateData, is reported as "New".
            string action = "New";
            if (this.StateData != null)
            {
                if (this.StateData.Action == PageViewModelAction.RollBack)
                {
                    action = "Previous";
                }

                else if (this.StateData.Action == PageViewModelAction.RollBackDispenser)
                {
                    action = "Clinic";
                }

                else if (this.StateData.Action == PageViewModelAction.Apply)
                {
                    action = "New";
                }
            }
            return action;
        }

        static readonly ILogger logger = LogProvider.LogManager.GetLogger<RfxPageViewModel>();
    }
}
