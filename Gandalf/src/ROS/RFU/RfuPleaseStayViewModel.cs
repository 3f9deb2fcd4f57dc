/*
 * Two pages of the firmware update flow. The "please stay" page shows one billboard with install
 * instructions and a centered continue button that leads to the checklist page. The success page
 * hides back navigation and replaces the footer with a single close button. It shows a check
 * image, a title and a message that depends on how many hearing instruments are paired.
 */
using Common;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using Model;
using MvvmCross.Core;
using System;
using System.Threading.Tasks;

namespace Gandalf.ROS.RFU
{
    public class RfuPleaseStayViewModel : AbstractRfuPageViewModel
    {
        /// <summary>
        /// The billboard is built anew on each call and stored in BillboardViewModel before being
        /// returned as the page's only element.
        /// </summary>
        protected override Task<PageElementViewModel[]> CreateItems ()
        {
            int huCount = Singleton.Get<IHearingModel>().Result.CurrentHearingSystem.GetPairedHearingInstruments().Count;

            this.BillboardViewModel = BillboardViewModel.CreateDefault(new StringsIds("RFUInstructionsBeforeSubtitle"), new StringsIds("RFUInstructionApproxInstallationTime"), "stay_in_app", new StringsIds("ROSRftInstallStayInApp"));

            return Task.FromResult(new PageElementViewModel[]
            {
                this.BillboardViewModel
            });
        }

        public BillboardViewModel BillboardViewModel { get; set; }

        protected override string LeaveView()
        {
            return "RFTInstallGuide2";
        }

        public RfuPleaseStayViewModel()
        {

            // The target page type is supplied through a delegate, and the button's visible text
            // is set afterwards on its label.
            ToolbarButtonViewModel continueButton = this.CreateDynamicStartButton(() => typeof(RfuChecklistViewModel), alignment: Alignment.Center, text: null);
            continueButton.Label.Text = new StringsIds("RFUContinueButtonText");
            Footer.AddButton(continueButton);
        }
    }

    public class RfuSuccessViewModel : AbstractRfuPageViewModel
    {
        protected override async Task<PageElementViewModel[]> CreateItems ()
        {
            // Example: two paired instruments choose the plural success message; one or zero
            // choose the Single message.
            int hiCount = (await Singleton.Get<IHearingModel>()).CurrentHearingSystem.GetPairedHearingInstruments().Count;

            StringsIds extras = hiCount > 1 ? new StringsIds("RemoteOptimizationRFUInstallationMessageInstallSuccessful") : new StringsIds("RemoteOptimizationRFUInstallationMessageInstallSuccessfulSingle");
            // From top to bottom: a spacer 150 high, the check image tinted with the success
            // color, a 10-high spacer, the title, another 10-high spacer, then the count-dependent
            // message.
            return new PageElementViewModel[]
            {
                new DividerPageElementViewModel() {BackgroundColor = SharedThemeManager.LightTheme.Background, Height = 150},

                ImagePageElementViewModel.CreateWithImage("con_middle_check_l", SharedThemeManager.LightTheme.Success),
                new DividerPageElementViewModel() {BackgroundColor = SharedThemeManager.LightTheme.Background, Height = 10},
                MessagePageElementViewModel.CreateDefaultCenteredWithText(new StringsIds("RemoteOptimizationRFXInstallationTitleInstallSuccessful")), 
                new DividerPageElementViewModel() {BackgroundColor = SharedThemeManager.LightTheme.Background, Height = 10},
                MessagePageElementViewModel.CreateDefaultCenteredWithText(extras),
            };
        }

        public RfuSuccessViewModel()
        {
            this.HidesBackNavigation = true;
            // Clearing the footer first leaves the close button as its only button.
            this.Footer.ButtonList.Clear();
            var closeButton = CreateCloseButton();
            Footer.AddButton(closeButton);
        }

    }
}
