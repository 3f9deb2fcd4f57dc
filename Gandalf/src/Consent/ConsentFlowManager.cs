/*
 * Starts consent flows. Each flow is keyed by a fresh Guid in the base navigation-state manager
 * and stamped with its creation time and the view model that launched it.
 */
using System;
using Gandalf.Classes;
using MvvmCross.Core.ViewModels;

namespace Gandalf.Consent
{
    public class ConsentFlowManager : NavigationStateManager<Guid, ConsentFlow>
    {
        public ConsentFlowManager() : base()
        {

        }

        public ConsentFlow StartNewConsentFlow(IMvxViewModel launcher)
        {
            // The check runs before StartNew, so a null launcher throws without creating a flow.
            if(launcher == null)
            {
                throw new ArgumentNullException("launcher");
            }

            var flow = StartNew(Guid.NewGuid());
            flow.CreatedDate = DateTimeOffset.Now;
            flow.Launcher = launcher;

            return flow;
        }
    }
}
