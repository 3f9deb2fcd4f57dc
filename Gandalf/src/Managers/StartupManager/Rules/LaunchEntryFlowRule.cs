/*
 * Startup rule that starts or restarts the entry flow once the terms are accepted. It keeps the
 * awaiting startup pass on this rule until the flow reports completion.
 */
using Gandalf.Classes;
using Gandalf.Managers.TermsManager;
using Gandalf.ViewModels.EntryFlow;
using System;
using System.Threading.Tasks;

namespace Gandalf.Managers.StartupManager.Rules
{
    public class LaunchEntryFlowRule : RuleAsync
    {
        private readonly IEntryFlowManager _entryFlowManager;
        private readonly ITermsManager _termsManager;

        public LaunchEntryFlowRule(IEntryFlowManager entryFlowManager, ITermsManager termsManager)
        {
            _entryFlowManager = entryFlowManager;
            _termsManager = termsManager;
        }

        public override bool ShowInDemoMode => false;

        /// <summary>
        /// Order matters here. An already active flow or unaccepted terms block the rule even when
        /// the user asked for a restart. Otherwise a restart request matches without asking
        /// ShouldStartEntryFlow.
        /// </summary>
        public override Task<bool> IsMatchAsync()
        {
            if (_entryFlowManager.IsEntryFlowActive)
                return Task.FromResult(false);

            if (!_termsManager.IsTermsAccepted())
                return Task.FromResult(false);

            if (_entryFlowManager.UserRequestedRestart)
                return Task.FromResult(true);

            return Task.FromResult(_entryFlowManager.ShouldStartEntryFlow(null));
        }

        public override Task<bool> ExecuteAsync()
        {
            Start();

            // Subscribed before launching, so a completion raised during the launch itself is
            // still handled.
            _entryFlowManager.EntryFlowCompleted += EntryFlowCompleted;
            if (_entryFlowManager.UserRequestedRestart)
                _entryFlowManager.RestartEntryFlowCommand.Execute(true);
            else
                _entryFlowManager.LaunchEntryFlow(FlowStateEnum.Start, false);

            // StartupManager awaits the task returned here, and the completion handler calls
            // Complete.
            return Wait();
        }

        private void EntryFlowCompleted()
        {
            // Unsubscribes before completing, so a later completion of the entry flow does not
            // reach this rule again.
            _entryFlowManager.EntryFlowCompleted -= EntryFlowCompleted;
            Complete();
        }

        /// <summary>
        /// Overload for an (object, EventArgs) signature. Whichever overload matches the event's
        /// delegate type is attached, and both end in the same unsubscribe and Complete.
        /// </summary>
        private void EntryFlowCompleted(object sender, EventArgs e)
        {
            EntryFlowCompleted();
        }
    }
}
