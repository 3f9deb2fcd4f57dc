/*
 * Install page of the firmware update flow. Once initialization completes, it creates a state
 * machine named "RfuInstallation" and gives it a demo installation or the real installation,
 * chosen by demo mode. The page hides back navigation.
 */
using Common.Statemachine.Runtime;
using Gandalf.Classes;
using Gandalf.NavigationFlow;
using Gandalf.ROS.Common;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.ROS.RFU.States;
using Common.Logging;
using CyveZo.App.CrashReporter;

namespace Gandalf.ROS.RFU
{
    [NavigationFlow(IsStartPage = true)]
    public class RfuInstallViewModel : AbstractRfuPageViewModel
    {
        /// <summary>
        /// Both are set once in OnInitComplete and kept by the page afterwards.
        /// </summary>
        private States.InstallationStateMachine stateMachine;
        private States.AbstractRfuInstallation smInstance;

        public RfuInstallViewModel()
        {
            this.HidesBackNavigation = true;
        }

        protected override void OnInitComplete()
        {
            stateMachine = this.SetupStateMachine();
        }

        private InstallationStateMachine SetupStateMachine()
        {
            var retval = new InstallationStateMachine("RfuInstallation");

            // The real installation also receives Tracker; the demo one gets only the machine,
            // this page and StateData.
            this.smInstance = this.IsInDemoMode 
                ? (AbstractRfuInstallation)new DemoRfuInstallation(retval, this, this.StateData) 
                : (AbstractRfuInstallation)new RfuInstallation(retval, this, this.StateData, Tracker);

            // The named argument asks the state machine to raise its events on the main thread.
            retval.Initialise(this.smInstance, autoInvokeEventsOnMainThread: true);

            return retval;
        }

        protected override Task<PageElementViewModel[]> CreateItems ()
		{
            // Shows whatever Elements holds at this moment, copied into an array.
            return Task.FromResult(Elements.ToArray());
		}

		protected override string LeaveView ()
		{
			return "RfuInstallation";
		}
	}
}
