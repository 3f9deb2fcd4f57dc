/*
 * Specializes the ROS page base for the RSR flow, with RsrFlowManager as the store and RsrFlow as
 * the state. Derived pages call DefaultInitRSRFlow to start a fresh flow, bind the wizard step
 * display to the navigation flow manager and load the persistence manager. They then call
 * DefaultOnItemsCreatedFlow, which either switches to demo-mode handling or applies the
 * open-request limit. Demo mode shows a notice or a stay/exit dialog, and the choices are kept in
 * a user setting. CancelFlow closes the flow's launcher, keeps flows that have moved past the New
 * state in the store, and reports a leave event when a page supplies one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud;
using Common;
using Common.Logging;
using Gandalf.Classes;
using Gandalf.ViewModels;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Gandalf.NavigationFlow;
using Persistence;
using CyveZo.App.Tracking.Gandalf.Extensions;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
namespace Gandalf.ROS.Common
{
    public abstract class RsrPageViewModel : ROSPageViewModel < RsrFlowManager, RsrFlow >
    {
        /// <summary>
        /// User setting key. Holding DoNotShowDemoModeCheckbox suppresses the demo-mode dialogs.
        /// </summary>
        private const string ShowDemoModeDialogSetting =
            "Gandalf.ROS.RSR.LaunchViewModel.ShowDemoModeDialogSetting";

        private static readonly ILogger logger = LogProvider.LogManager.GetLogger<RsrPageViewModel>();
        /// <summary>
        /// Filled by DefaultInitRSRFlow, or on demand by DefaultDemoModeFlow if that runs first.
        /// </summary>
        private IPersistenceManager persistenceMgr;

        /// <summary>
        /// Stored in the setting above as the "do not show again" marker. -1 is stored when the
        /// checkbox is left unchecked.
        /// </summary>
        public const int DoNotShowDemoModeCheckbox = 1000;
        /// <summary>
        /// Serves both as the wizard step count in the constructor and as the open-request limit in
        /// DefaultOnItemsCreatedFlow.
        /// </summary>
        public const int MaxCnt = 5;

        public RsrPageViewModel()
        {
            this.Title = CreateTitle(new StringsIds("ROSNewRSRTitleNewServiceRequest"));
            // DefaultInitRSRFlow replaces this with a wizard of the requested step count.
            this.WizardStatusViewModel = WizardStatusViewModelFactory.Create(numberOfSteps: MaxCnt);
        }


        /// <summary>
        /// Replaces the base behaviour rather than extending it: when a state object is present,
        /// the base removal is not called.
        /// </summary>
        protected override void CancelFlow()
        {
            if (StateData != null)
            {
                // Only a flow still in the New state is removed. Flows in any later state stay in
                // the store after the pages close.
                if (StateData.FlowState == RsrFlowState.New)
                {
                    StateDataManager.Remove(StateData.Id);
                }
                // Closes the page that started the flow, as recorded by the first continue button.
                Close(StateData.Launcher);
                StateDataManager = null;
                StateData.Launcher = null;
                StateData = null;
            }
            else
            {
                // do base cleanup, defensively
                base.CancelFlow();
            }

            // Tracking runs in both branches. Pages that keep LeaveView's empty default report
            // nothing.
            if (!string.IsNullOrEmpty(LeaveView()))
            {
                Tracker.RSREvent().FittingRequestFinished("Leave", LeaveView());
            }
        }

        public void DefaultInitRSRFlow(int numberOfSteps, int currentStep = 0)
        {
            // The as-cast gives a usable manager only when the registered one is an
            // AutoNavigationFlowManager.
            var    flowMgr   = MvvmCross.Platform.Mvx.GetSingleton<INavigationFlowManager>() as AutoNavigationFlowManager;
            // Starts a new flow with this page passed in and makes it this page's StateData,
            // replacing any flow that Init found.
            var    flow      = StateDataManager.StartNewRsrFlow(this);
           
            StateData = flow;
            StateData.PreflightResult = RSRPreflightResult.None;
            WizardStatusViewModel = WizardStatusViewModelFactory.Create(numberOfSteps: numberOfSteps);
            // Removing before adding keeps the handler from being attached twice to the event for
            // one wizard instance.
            flowMgr.CurrentStepChanged -= WizardStatusViewModel.OnCurrentStepChanged;
            flowMgr.CurrentStepChanged += WizardStatusViewModel.OnCurrentStepChanged;
            WizardStatusViewModel.CurrentStep = currentStep;

            // ensure we are set up to track the transformation from THIS view model to the next (and back)
            flowMgr.StartListeningToViewModelChanges(this.GetType());
            // Blocks on the task, so this call returns only once the persistence manager is
            // available.
            var persistenceMgrTask = Singleton.Get<IPersistenceManager>();
            persistenceMgrTask.Wait();
            persistenceMgr = persistenceMgrTask.Result;
        }
        
        public void DefaultOnItemsCreatedFlow(Action addDemoModeElements, bool ShouldPerformRSRCountChecks = true)
        {
            _ = CloudManager.Consent.CloudAvailability;
            // In demo mode the request-limit checks are skipped entirely.
            if (IsInDemoMode)
            {
                DefaultDemoModeFlow(addDemoModeElements);
                return;
            }
            // Limit checks run only when the caller asks for them and the flow was not started
            // from FPR. A null StateData counts as not started from FPR.
            if ((StateData == null || StateData.StartedFromFPR == false) && ShouldPerformRSRCountChecks)
            {
                // Example with MaxCnt 5: a count of 4 shows the fifth-request notice and leaves
                // the footer as it is. A count of 5 or more shows the limit dialog and replaces
                // all footer buttons with a single cancel button.
                int count = ROSCacheHelper.GetRsrCount();
                logger.Trace("Count of open RSRs within last 30 days: {0}", count);
                if (count == MaxCnt - 1)
                {
                    // show 5. rsr notification popup
                    DialogViewModel.ShowDialog(new StringsIds("ROSNewRSR5thHeader"), new StringsIds("ROSNewRSRLabel5thRequest"), orientation: GNOrientation.Horizontal, uitestid: UITestIDs.DialogBoxNotification);
                }

                if (count >= MaxCnt)
                {
                    DialogViewModel.ShowDialog(new StringsIds("ROSNewRSRLabelRequestLimitHeader"), new StringsIds("ROSNewRSRLabel6thRequest"), orientation: GNOrientation.Horizontal, uitestid: UITestIDs.DialogBoxNotification);
                    Footer.ButtonList.Clear();
                    Footer.AddButton(CreateCancelButton(Alignment.Right));
                    
                    if (WizardStatusViewModel != null)
                    {
                        // The wizard also gets a close button, and its first button takes the
                        // Element colour.
                        WizardStatusViewModel.AddCloseButton(this);
                        var firstbutton = WizardStatusViewModel.ButtonList.FirstOrDefault();
                        if ( firstbutton != null )
                        {
                            firstbutton.NormalColor = SharedThemeManager.LightTheme.Element;
                        }
                    }
                }
            }
        }
        public void DefaultDemoModeFlow(Action addDemoModeElements)
        {
            addDemoModeElements.Invoke();

            if (persistenceMgr == null)
            {
                var persistenceMgrTask = Singleton.Get<IPersistenceManager>();
                persistenceMgrTask.Wait();
                persistenceMgr = persistenceMgrTask.Result;
            }

            // Read as an int, and only the value DoNotShowDemoModeCheckbox has a meaning here.
            var settingValue = persistenceMgr.GetUserSettingAsInt(ShowDemoModeDialogSetting);
            var ci = CloudAvailabilityInfo.Get(
                                     isRfuAvailable: persistenceMgr.GetUserSettingAsBool("testSettings.cloud.isRfuAvailable", true),
                                     isRosAvailable: persistenceMgr.GetUserSettingAsBool("testSettings.cloud.isRosAvailable", true)); 
            // A missing availability value counts as available. When the service is not available,
            // the "not enabled" notice is shown once, and the setting is then stored so it is
            // suppressed afterwards.
            if (settingValue != DoNotShowDemoModeCheckbox && !ci.IsRosAvailable.GetValueOrDefault(true))
            {
            DialogViewModel.ShowDialog(
                        title: new StringsIds("ROSNewRsrDialogTitleRosNotEnabled"),
                        message: new StringsIds("ROSNewRsrDialogLabelRosNotEnabled"), 
                        orientation: GNOrientation.Horizontal, uitestid: UITestIDs.DialogBoxDemoMode);
                    persistenceMgr.SetUserSetting(ShowDemoModeDialogSetting, DoNotShowDemoModeCheckbox);
                return;
            }

            // When suppression is stored, the elements are added without any dialog.
            if (settingValue == DoNotShowDemoModeCheckbox)
            {
                addDemoModeElements.Invoke();
            }
            else
            {
                // Set by whichever dialog button is tapped. It stays false if the dialog closes
                // without a tap, which counts as leaving demo mode.
                bool stay = false;

                MvxCommand okCommand = new MvxCommand(() => stay = true);
                MvxCommand cancelCommand = new MvxCommand(() => stay = false);

                Action<DialogViewModel> dialogClosed = (dlg =>
                {
                    // The checkbox choice is stored on every close, so leaving it unchecked later
                    // resets the setting to -1.
                    persistenceMgr.SetUserSetting(ShowDemoModeDialogSetting, dlg.IsChecked ? DoNotShowDemoModeCheckbox : -1);
                    if (stay)
                    {
                        addDemoModeElements.Invoke();
                    }
                    else
                    {
                        // Leaving turns demo mode off and reruns OnInitComplete so the page can
                        // rebuild for normal mode.
                        DemoModeHelper.SetDemoMode(false);
                        OnInitComplete();
                    }

                });

                List<DialogButtonViewModel> buttonItems = new List<DialogButtonViewModel>
                {
                    DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ROSNewRSRButtonStayInDemoMode"), okCommand, true),
                    DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("ROSNewRSRButtonExitDemoMode"), cancelCommand, true)
                };

                DialogViewModel.ShowDialog(new StringsIds("ROSNewRSRDemoModeHeader"), new StringsIds("ROSNewRSRLabelDemoYouAreInDemoMode2"),
                    buttons: buttonItems, checkboxText: new StringsIds("ROSNewRSRLabelDemoModeDontShowAgain"),
                     completionHandler: dialogClosed,
                     orientation: GNOrientation.Horizontal, uitestid: UITestIDs.DialogBoxDemoMode);
            }
        }
        
        /// <summary>
        /// async void, so the caller cannot await completion. Sync failures are logged here and do
        /// not reach the caller.
        /// </summary>
        public async void CheckForCreateItemsAsyc()
        {
            try
            {
                await ROSCacheHelper.SynchronizeRsrCount();
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Failed to sync RSR count with cloud.");
            }
        }

        public void ShowRollbackDialog()
        {
            // Creates the dialog view model and starts the rollback through it. No result is
            // returned.
            var showRollback = new ROSDialogViewModel();
            showRollback.StartRollback();
        }
       }
}
