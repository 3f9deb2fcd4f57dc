/*
 * Builds the install-guide page of a wizard-style flow. The constructor subscribes the wizard
 * status to step changes, resets it to the first step and adds a continue button pointing to
 * PleaseStayViewModel. Init keeps the page arguments, and NavigationWillOccur later copies three
 * of their values into StateData. CreateItems picks the billboard texts from how many hearing
 * instruments are paired and whether any of them supports battery charging.
 */
using System.Linq;
using System.Threading.Tasks;
using Common;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Binding;
using MvvmCross.Platform;
using CyveZo.App.Tracking.Gandalf.Events;
using CyveZo.App.Tracking.Gandalf.Extensions;

namespace Gandalf.ROS.InstallRfx
{
    [NavigationFlow(true)]
    public class InstallGuideViewModel : RfxPageViewModel
    {
        /// <summary>
        /// Set by Init and read in NavigationWillOccur, so Init must have run before navigation
        /// leaves this page.
        /// </summary>
        private PageViewModelInitArguments args;
        public BillboardViewModel BillboardViewModel { get; set; }

        public InstallGuideViewModel()
        {
            var navigationFlow = Mvx.GetSingleton<INavigationFlowManager>() as AutoNavigationFlowManager;
            // Removing the handler before adding it leaves at most one subscription, even when
            // this page is built more than once.
            navigationFlow.CurrentStepChanged -= WizardStatusViewModel.OnCurrentStepChanged;
            navigationFlow.CurrentStepChanged += WizardStatusViewModel.OnCurrentStepChanged;
            navigationFlow.StartListeningToViewModelChanges(GetType(), false);

            WizardStatusViewModel.ShowView = true;
            WizardStatusViewModel.CurrentStep = 0;

            // The lambda supplies the target page type for the button.
            var continueButton = CreateDynamicStartButton(() => typeof(PleaseStayViewModel));
            continueButton.Label.Text = new StringsIds("ROSRftDetailsContinueButton");
            Footer.AddButton(continueButton);

            //TRACKING
            Tracker.NavigationEvent().NavigatedTo(ViewType.CustomerApp_ROS_InstallGuide);
        }

        public override void Init(PageViewModelInitArguments args)
        {
            base.Init(args);
            this.args = args;
        }

        protected override void NavigationWillOccur()
        {
            // When StateData is null nothing is copied; the error trace below is the only effect.
            if (StateData != null)
            {
                StateData.RfxId = args.RfxId;
                StateData.ItemType = args.ItemType;
                StateData.Action = args.InstallAction;
            }
            else
                MvxBindingTrace.Trace(MvvmCross.Platform.Platform.MvxTraceLevel.Error, "StateData is null in StateData!");
        }


        protected override Task<PageElementViewModel[]> CreateItems()
        {
            var hearingModel = Singleton.Get<IHearingModel>().Result;
            var hearingInstruments = hearingModel.CurrentHearingSystem.GetPairedHearingInstruments();
            // Zero or one paired instrument counts as a single fitting.
            var isSingleFitting = hearingInstruments.Count < 2;
            // Four hints are possible. For example, two paired instruments where one supports
            // charging give "ROSInstallNewFittingPlaceChargedBatteries".
            var hint = hearingInstruments.Any(x => x.BatteryChargingSupported)
                ? isSingleFitting
                    ? new StringsIds("ROSInstallNewFittingPlaceChargedBatteriesSingle")
                    : new StringsIds("ROSInstallNewFittingPlaceChargedBatteries")
                : isSingleFitting
                    ? new StringsIds("ROSInstallNewFittingPlaceFreshBatteriesSingle")
                    : new StringsIds("ROSInstallNewFittingPlaceFreshBatteries");
            // The body text follows the same single/pair choice as the hint, and
            // "place_near_mobile" is passed through as the billboard's image key.
            BillboardViewModel = BillboardViewModel.CreateDefault(new StringsIds( "RemoteOptimizationRFXInstallationInstructionsTitleInstructionSteps"),
                                                                  isSingleFitting
                                                                      ? new StringsIds("ROSInstallNewFittingPlaceSingle")
                                                                      : new StringsIds("ROSInstallNewFittingPlace"),
                                                                  "place_near_mobile",
                                                                  hint);

            // The page shows this one billboard and nothing else.
            return Task.FromResult(new PageElementViewModel[] { BillboardViewModel });
        }

        /// <summary>
        /// Returns a fixed identifier no matter what the page state is.
        /// </summary>
        protected override string LeaveView()
        {
            return "RFTInstallGuide1";
        }
    }
}
