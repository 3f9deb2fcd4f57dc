/*
 * Event data carrying the flow state that was reached; its private setter fixes the state at
 * construction.
 */
using System;

namespace Gandalf.OpenTok.RemoteDevice
{
    public class StateChangedEventArgs : EventArgs
    {
        public RemoteFittingFlowStateMachine.RemoteFittingFlowState CurrentState { get; private set; }

        public StateChangedEventArgs(RemoteFittingFlowStateMachine.RemoteFittingFlowState currentState)
        {
            CurrentState = currentState;
        }
    }
}
