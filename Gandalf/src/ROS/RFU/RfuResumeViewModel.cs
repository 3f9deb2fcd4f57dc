/*
 * The resume installation runs through an RfuResumeStateMachine that is created once
 * initialisation completes. An RfuResumeInstance drives it and receives this page and its
 * StateData, and CreateItems shows whatever Elements holds when it is called.
 */
using Common.Statemachine.Runtime;
using Gandalf.NavigationFlow;
using Gandalf.ViewModels;
using Gandalf.ViewModels.Common;
using Gandalf.ViewModels.Common.Pages;
using System.Linq;
using System.Threading.Tasks;
using Gandalf.ROS.RFU.States;

namespace Gandalf.ROS.RFU
{
    /// <summary>
    /// Page that continues an interrupted installation, using the StateData saved for the flow.
    /// </summary>
    [NavigationFlow(IsStartPage = true)]
    public class RfuResumeViewModel : AbstractRfuPageViewModel
    {
        RfuResumeStateMachine stateMachine;
        protected override string LeaveView()
        {
            return "RfuResumeScreen";
        }

        protected override void OnInitComplete()
        {
            base.OnInitComplete();

            this.stateMachine = this.SetupStateMachine();
        }

        private RfuResumeStateMachine SetupStateMachine()
        {
            var retval = new RfuResumeStateMachine("RfuResumeInstallation");

            // Unlike the install page, there is no demo branch here: the resume instance is used
            // whether or not demo mode is on.
            AbstractRfuResumeInstance smInstance = new RfuResumeInstance(retval, this, StateData);

            retval.Initialise(smInstance, autoInvokeEventsOnMainThread: true);
            return retval;
        }
      

        protected override Task<PageElementViewModel[]> CreateItems ()
        {
            return Task.FromResult(Elements.ToArray());
        }
    }
}
