/*
 * A program state advances per instrument side through the manager, accepts the state before it,
 * and can reset the machine.
 */
using CyveZo.App.Model;
using CyveZo.XPlatform.Logging;

namespace Gandalf.Managers
{
    public interface IProgramState
    {
        void TransitionToNextState(IProgramManager manager, HearingInstrumentSide side);
        void Accept(IProgramState previousState);
        void ResetStateMachine();
    }
}
