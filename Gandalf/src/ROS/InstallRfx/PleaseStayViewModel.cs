/*
 * Shows a wizard page telling the user to stay in the app during installation. Its content is a
 * single billboard. Its one footer button moves the flow on to RftPreFlightViewModel.
 */
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using System.Threading.Tasks;

namespace Gandalf.ROS.InstallRfx
{
    [NavigationFlow(true)]
    public class PleaseStayViewModel : RfxPageViewModel
    {
        public BillboardViewModel BillboardViewModel { get; set; }

        public PleaseStayViewModel()
        {
            // The target page type is supplied through a factory delegate rather than passed
            // directly.
            var button = CreateDynamicStartButton(() => typeof(RftPreFlightViewModel));
            button.Label.Text = new StringsIds("ROSRftAcceptAndInstallButton");
            Footer.AddButton(button);
        }

        protected override Task<PageElementViewModel[]> CreateItems()
        {
            // Reads the paired instrument count by waiting on the hearing model task to finish.
            var numberOfHIs = global::Common.Singleton.Get<Model.IHearingModel>().Result.CurrentHearingSystem.GetPairedHearingInstruments().Count;

            BillboardViewModel = BillboardViewModel.CreateDefault(new StringsIds("RemoteOptimizationRFXInstallationInstructionsTitleInstructionSteps"),
                new StringsIds("ROSRftInstallationOnlyOneMinute"),
                "stay_in_app",
                new StringsIds("ROSRftInstallStayInApp"));

            return Task.FromResult(new PageElementViewModel[]
            {
                this.BillboardViewModel
            });
        }

        protected override string LeaveView()
        {
            return "RFTInstallGuide2";
        }
    }
}
