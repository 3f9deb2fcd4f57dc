/*
 * A state in a machine over ProgramManager. It transitions per HearingInstrumentSide, accepts its
 * previous state and can reset the machine.
 */
using Model;

namespace Gandalf
{
    public interface IProgramState
    {
        void TransitionToNextState(ProgramManager manager, HearingInstrumentSide side);

        void Accept(IProgramState previousState);

        void ResetStateMachine();
    }
}
