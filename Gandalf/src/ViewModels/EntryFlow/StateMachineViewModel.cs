/*
 * Base for state-machine screens; RootStateMachine calls Cleanup after each event and TearDown on
 * transitions.
 */
using MvvmCross.Core.ViewModels;
using Plugin.DeviceInfo.Abstractions;

namespace Gandalf.ViewModels.EntryFlow
{
    public abstract class StateMachineViewModel : MvxViewModel
    {
        virtual protected void OnInit() { }

        public abstract void Cleanup();
        public abstract void TearDown();
    }
}
