/*
 * Start page of the RSR flow. It first shows a loading element; once items are created it fills
 * the footer with cancel and start buttons and adds a wizard close button that asks for
 * confirmation. Pressing start creates new RSR flow state, hooks the wizard progress to the
 * navigation manager's step changes and shows PreFlightViewModel with the new flow's id.
 */
using MvvmCross.Platform;
using MvvmCross.Core.ViewModels;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Factories;
using Gandalf.ViewModels.Common.Pages;
using System;
using System.Threading.Tasks;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Common;
using Model;
using UITestIDs = Gandalf.UITestIDs;
using Gandalf.Classes;
using CyveZo.App.Tracking.Gandalf.Extensions;
using RSR = Gandalf.ROS.RSR;
using System.Linq;
using Persistence;

namespace Gandalf.ROS.RSR
{
    [NavigationFlow(startFlow: true)]
    public class LaunchViewModel : RsrPageViewModel
    {
        private IPersistenceManager persistenceMgr;
        /// <summary>
        /// The constructor blocks on Task.Wait until the persistence manager is available; a failed
        /// task surfaces here as an AggregateException.
        /// </summary>
        public LaunchViewModel()
        {
            Task<IPersistenceManager> persistenceMgrTask = Singleton.Get<IPersistenceManager>();
            persistenceMgrTask.Wait();
            persistenceMgr = persistenceMgrTask.Result;

            // Placeholder shown until CreateItems supplies the real elements.
            Elements.Reload(new[]
            {
                new LoadingViewModel
                {
                    Message = new StringsIds("RemoteOptimizationRFXDetailsLoadingMessage"),
                }
            });

            //Tracking: Navigated To New Screen
            this.Tracker.NavigationEvent().NavigatedTo(CyveZo.App.Tracking.Gandalf.Events.ViewType.RemoteOptimizationIntro);
        }

        protected override string LeaveView()
        {
            return "LaunchScreen";
        }

        /// <summary>
        /// Flow state is created first because its Id is passed to the next page.
        /// </summary>
        private void StartRsr()
        {
            var flowData = this.StateDataManager.StartNewRsrFlow(this);
            flowData.StartedFromFPR = false;

            var nav = Mvx.GetSingleton<INavigationFlowManager>() as AutoNavigationFlowManager;
            // Removing the handler before adding it keeps a single subscription if start is
            // pressed more than once.
            nav.CurrentStepChanged -= this.WizardStatusViewModel.OnCurrentStepChanged;
            nav.CurrentStepChanged += this.WizardStatusViewModel.OnCurrentStepChanged;
            nav.StartListeningToViewModelChanges(this.GetType(), false);
            this.ShowViewModel<PreFlightViewModel>(new PageViewModelInitArguments() { FlowId = flowData.Id });
        }

        /// <summary>
        /// Clearing the footer first keeps repeated calls from stacking buttons.
        /// </summary>
        protected override void OnItemsCreatedAsync()
        {
            base.OnInitComplete();
            this.Footer.ButtonList.Clear();

            this.DefaultOnItemsCreatedFlow(this.AddDemoModeElements, true);

            // If the default flow already added buttons, for example through AddDemoModeElements,
            // they are kept and this normal set is skipped.
            if (this.Footer.ButtonList.Count == 0)
            {
                this.Footer.AddButton(CreateCancelButton(Alignment.Right));
                var nextButton = CreateButton(new SimplePageButtonCommand(m => this.StartRsr(), m => true),
                    this.CreateButtonLabel(new StringsIds("RemoteOptimizationRFXInstallationButtonStart"), SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight), null, ToolbarButtonType.Standard, Alignment.Center, Alignment.Left);
                this.Footer.AddButton(nextButton);

                if (this.WizardStatusViewModel != null)
                {
                    this.WizardStatusViewModel.AddCloseButton(this.ShowDialogClose);
                    // Recolours the first wizard toolbar button; the null check skips this when
                    // the list is empty.
                    var cancelToolbarButton = this.WizardStatusViewModel.ButtonList.FirstOrDefault();
                    if (cancelToolbarButton != null)
                    {
                        cancelToolbarButton.NormalColor = SharedThemeManager.LightTheme.Element;
                    }
                }
            }
        }

        /// <summary>
        /// Both dialog buttons close the dialog, but only the first also closes this page; the
        /// second has no command, so it just dismisses the dialog.
        /// </summary>
        private void ShowDialogClose()
        {
            MvxCommand okCommand = new MvxCommand(() => this.Close(this));

            var buttons = new System.Collections.Generic.List<DialogButtonViewModel>()
            {
                DialogViewModelInitArguments.CreateDefaultButton(new StringsIds("RemoteOptimizationRFXInstallationLabelCloseAfterInstall"),
                    okCommand, isCloseButton: true),
                DialogViewModelInitArguments.CreateBoldButton(new StringsIds("FPRAbortAlertButtonLabelDontClose"), null, isCloseButton: true),
            };

            DialogViewModel.ShowDialog(
                new StringsIds("FPRAbortAlertHeader"),
                new StringsIds("FPRAbortAlertBody"),
                buttons,
                uitestid: UITestIDs.DialogBoxAreYouSure);
        }

        /// <summary>
        /// Builds the same cancel and start buttons as the normal path, except that the start
        /// button is created without the alignment arguments.
        /// </summary>
        void AddDemoModeElements()
        {
            // make sure that buttons are only added once
            this.Footer.ButtonList.Clear();

            this.Footer.AddButton(CreateCancelButton(Alignment.Right));
            var nextButton = CreateButton(new SimplePageButtonCommand(m => this.StartRsr(), m => true),
                this.CreateButtonLabel(new StringsIds("RemoteOptimizationRFXInstallationButtonStart"), SharedThemeManager.LightTheme.FontStyles.ToolbarItemActionActiveRight), null, ToolbarButtonType.Standard);
            this.Footer.AddButton(nextButton);
        }

        protected override async Task<PageElementViewModel[]> CreateItems()
        {
            this.CheckForCreateItemsAsyc();

            // Task.FromResult wraps an array that is already built, so the items are created
            // synchronously on the calling thread.
            return await Task.FromResult(new PageElementViewModel[] {
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds()),
                MessagePageElementViewModel.CreateCaptionHeaderWithText(new StringsIds("ROSNewRsrLabelNeedHelpTitle")),
                MessagePageElementViewModel.CreateHeaderMessageWithText(new StringsIds("ROSNewRSRMessage")),
                new FlowDescriptionViewModel()
                });
        }
    }
}
